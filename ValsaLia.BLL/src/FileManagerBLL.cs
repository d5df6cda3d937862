/*
 * Performs file manager operations (listing, paging, deleting, renaming, moving and creating files
 * and directories) under a caller-supplied root path, plus cleanup of an upload temp directory.
 * Each public method joins root, current directory and name in the same way: a non-empty current
 * directory gets a trailing "/", the path is cleaned by FormatPath, and names are screened by
 * CheckName. Mutating methods report through one shared TipsInfo. Setting its State to 0 marks a
 * refusal, and every method returns that same object.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ValsaLia.Utils;
using ValsaLia.Common;
using ValsaLia.DAL;

namespace ValsaLia.BLL
{
    /// <summary>
    /// 文件管理器
    /// </summary>
    public class FileManagerBLL
    {
        /// <summary>
        /// One instance per FileManagerBLL, and no method resets it. Once any call sets State to 0,
        /// UpdateFile, MoveFile and AddFile on the same object return early from then on.
        /// </summary>
        private TipsInfo _TipsInfo;

        public FileManagerBLL()
        {
            _TipsInfo = new TipsInfo();
        }

        /// <summary>
        /// 目录列表
        /// </summary>
        /// <param name="rootPath">根目录</param>
        /// <param name="currentPath">当前目录</param>
        /// <param name="keyWord">关键字</param>
        public IEnumerable<DirectoryItemInfo> List(string rootPath, string currentPath = "", string keyWord = null, Func<IEnumerable<DirectoryItemInfo>, IEnumerable<DirectoryItemInfo>> func = null)
        {
            // An empty current directory adds nothing, so the root is listed directly; otherwise
            // the "/" keeps the directory and the name apart.
            if (currentPath != "")
            {
                currentPath += "/";
            }
            currentPath = rootPath + currentPath;
            // FormatPath runs here over the whole combined path, root included, whereas PageList
            // cleans only the current-directory part.
            currentPath = FormatPath(currentPath);

            var temp = IOHelper.DirectoryList(currentPath);

            if (func != null)
            {
                // The custom transform runs before the keyword filter, so the filter only sees
                // items that func kept.
                temp = func(temp);
            }

            if (!string.IsNullOrEmpty(keyWord))
            {
                // Both sides are lowercased, so matching ignores case: keyword "Log" matches
                // "app.LOG.txt".
                keyWord = keyWord.ToLower();
                temp = temp.Where(c => c.Name.ToLower().Contains(keyWord));
            }
            return temp;
        }

        public IEnumerable<DirectoryItemInfo> PageList(NameValueCollection form, string rootPath, string currentPath, PageInfo pageInfo, Func<IEnumerable<DirectoryItemInfo>, IEnumerable<DirectoryItemInfo>> func = null)
        {
            // Only the root is mapped; FormatPath below touches just the current-directory part.
            rootPath = IOHelper.MapPath(rootPath);
            if (currentPath != "")
            {
                currentPath += "/";
            }

            currentPath = FormatPath(currentPath);
            currentPath = StringHelper.Combine(rootPath, currentPath);

            var temp = IOHelper.DirectoryList(currentPath);
            int pageNo = 1;
            if (StringHelper.IsInt(form["page"]))
            {
                pageNo = int.Parse(form["page"]);
            }
            int pageSize = 20;
            if (StringHelper.IsInt(form["pagesize"]))
            {
                pageSize = int.Parse(form["pagesize"]);
            }
            if (pageSize <= 0)
            {
                pageSize = 20;
            }
            // The count is taken before func runs, so RecordCount and PageCount describe the
            // unfiltered listing.
            int ncount = temp.Count();

            pageInfo.RecordCount = ncount;
            // Ceiling division: 45 items with pageSize 20 give 45/20 = 2 plus 1 for the remainder,
            // so 3 pages.
            int pageCount = ncount % pageSize == 0 ? ncount / pageSize : ncount / pageSize + 1;

            if (pageNo <= 0)
            {
                pageNo = 1;
            }
            // With an empty listing pageCount is 0, so pageNo becomes 0 and Skip gets -20. LINQ
            // treats a negative skip as zero, and the result is empty.
            if (pageNo > pageCount)
            {
                pageNo = pageCount;
            }

            pageInfo.PageCount = pageCount;
            pageInfo.PageSize = pageSize;
            pageInfo.CurrentPage = pageNo;

            if (func != null)
            {
                temp = func(temp);
            }

            return temp.Skip((pageNo - 1) * pageSize).Take(pageSize);
        }


        /// <summary>
        /// 删除
        /// </summary>
        public TipsInfo Delete(string rootPath, string currentPath, String delName, bool isDirectory = true)
        {
            if (currentPath != "")
            {
                currentPath += "/";
            }
            // Rejects names that are only slashes, backslashes, dots or spaces, such as "/./",
            // which would otherwise point at the current directory itself.
            if (string.IsNullOrWhiteSpace(delName) || delName.Trim().Trim('/', '\\', '.', ' ').Length == 0)
            {
                throw new Exception("delName参数为空！");
            }
            CheckName(delName);
            currentPath = FormatPath(currentPath);
            currentPath = StringHelper.Combine(rootPath, currentPath);
            currentPath += delName;
            // File deletion is not wrapped, so its exceptions reach the caller. Directory deletion
            // failures are turned into State 0 with the exception message.
            if (!isDirectory)
            {
                IOHelper.DelFile(currentPath);
            }
            else
            {
                try
                {
                    // The second argument is true, so the directory is deleted recursively.
                    IOHelper.DelDirectory(currentPath, true);
                }
                catch (Exception ex)
                {
                    _TipsInfo.State = 0;
                    _TipsInfo.Msg = ex.Message;
                }
            }
            return _TipsInfo;
        }

        /// <summary>
        /// 更新文件
        /// </summary>
        public TipsInfo UpdateFile(string rootPath, string currentPath, string FileName, string content)
        {
            if (String.IsNullOrEmpty(FileName))
            {
                throw new Exception("FileName参数不能为空");
            }
            CheckName(FileName);
            if (currentPath != "")
            {
                currentPath += "/";
            }
            currentPath = FormatPath(currentPath);
            currentPath = StringHelper.Combine(rootPath, currentPath);
            currentPath += FileName;

            // Nothing in this method sets State, so this only returns early when an earlier call
            // on this instance already did.
            if (_TipsInfo.State == 0)
            {
                return _TipsInfo;
            }
            IOHelper.UpdateFile(currentPath, content);
            return _TipsInfo;
        }

        /// <summary>
        /// 移动文件
        /// </summary>
        public TipsInfo MoveFile(string rootPath, string currentPath, string oldName, string newName)
        {

            if (string.IsNullOrEmpty(oldName))
            {
                throw new Exception("oldName参数为空！");
            }
            if (string.IsNullOrEmpty(newName))
            {
                throw new Exception("newName参数为空！");
            }
            if (currentPath != "")
            {
                currentPath += "/";
            }
            CheckName(oldName);
            CheckName(newName);
            currentPath = FormatPath(currentPath);
            currentPath = StringHelper.Combine(rootPath, currentPath);
            oldName = currentPath + oldName;
            newName = currentPath + newName;
            // This check and the whitelist check both only record a refusal, and one State test
            // below then decides. The message left is the whitelist's if both fail.
            if (IOHelper.FileIsExists(newName))
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = "目标文件已经存在，请重新填写一个名称！";
            }
            CheckWhiteList(newName); //检查白名单

            if (_TipsInfo.State == 0)
            {
                return _TipsInfo;
            }

            // The dot test runs on the combined full paths, not the bare names; if it fails,
            // nothing moves and the unchanged TipsInfo is returned.
            if (oldName.IndexOf(".") > 0 && newName.IndexOf(".") > 0)
            {
                IOHelper.MoveFile(oldName, newName);
            }
            return _TipsInfo;
        }

        /// <summary>
        /// 移动文件夹
        /// </summary>
        public TipsInfo MoveDirectory(string rootPath, string currentPath, string oldName, string newName)
        {
            if (string.IsNullOrEmpty(oldName))
            {
                throw new Exception("oldName参数为空！");
            }
            if (string.IsNullOrEmpty(newName))
            {
                throw new Exception("newName参数为空！");
            }
            if (currentPath != "")
            {
                currentPath += "/";
            }
            CheckName(oldName);
            CheckName(newName);
            currentPath = FormatPath(currentPath);
            currentPath = StringHelper.Combine(rootPath, currentPath);
            oldName = currentPath + oldName;
            newName = currentPath + newName;
            // Only the target path is cleaned again; the source is used as combined.
            newName = FormatPath(newName);
            // A file with the target name blocks the move as well as a directory.
            if (IOHelper.DirectoryIsExists(newName) || IOHelper.FileIsExists(newName))
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = "目标目录已经存在，请重新填写一个名称！";
                return _TipsInfo;
            }
            IOHelper.MoveDirectory(oldName, newName);
            return _TipsInfo;

        }

        /// <summary>
        /// 新建文件
        /// </summary>
        public TipsInfo AddFile(string rootPath, string currentPath, string AddName)
        {
            // A name without any dot is thrown out before anything else; a null AddName fails here
            // with a null reference.
            if (AddName.IndexOf(".") < 0)
            {
                throw new Exception("无效的文件格式！");
            }
            CheckName(AddName);
            if (currentPath != "")
            {
                currentPath += "/";
            }
            currentPath = FormatPath(currentPath);
            currentPath = StringHelper.Combine(rootPath, currentPath);
            currentPath += AddName;
            if (IOHelper.FileIsExists(currentPath))
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = "此文件已经存在，请重新填写！";
                return _TipsInfo;
            }

            // The whitelist is checked against the bare name, so only its extension matters.
            CheckWhiteList(AddName); //检查白名单

            if (_TipsInfo.State == 0)
            {
                return _TipsInfo;
            }

            IOHelper.CreateFile(currentPath, "", false);
            return _TipsInfo;
        }

        /// <summary>
        /// 新建文件夹
        /// </summary>
        public TipsInfo AddDirectory(string rootPath, string currentPath, string AddName)
        {
            if (string.IsNullOrEmpty(AddName))
            {
                throw new Exception("AddName参数为空！");
            }
            if (currentPath != "")
            {
                currentPath += "/";
            }
            // AddName skips CheckName. The whole combined path is instead passed through
            // FormatPath, which strips "../" and "..\" sequences.
            currentPath = rootPath + currentPath + AddName;
            currentPath = FormatPath(currentPath);
            if (IOHelper.DirectoryIsExists(currentPath))
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = "此目录已经存在，请重新填写！";
                return _TipsInfo;
            }
            IOHelper.CreateDirectory(currentPath);
            return _TipsInfo;
        }

        /// <summary>
        /// 文件白名单检查
        /// </summary>
        private void CheckWhiteList(string fileName)
        {
            if (!CommonHelper.IsCanUploadExt(fileName))
            {
                _TipsInfo.State = 0;
                _TipsInfo.Msg = "禁止的文件格式！";
            }
        }

        /// <summary>
        /// 格式化路径
        /// </summary>
        private string FormatPath(string path)
        {
            // Null-byte markers, semicolons, colons and spaces are removed before the traversal
            // loop, so pieces joined by a space cannot form "../" later.
            string result = path.Replace("%00", "").Replace(";", "").Replace(":", "").Replace(" ", "").Replace("0x00", "");
            string previous;
            // The loop repeats until nothing changes, because one pass can create a new sequence.
            // "....//" loses the "../" starting at index 2, leaving "../", which the next pass
            // removes, giving "".
            do
            {
                previous = result;
                result = result.Replace("../", "").Replace("..\\", "");
            } while (result != previous);
            return result;
        }

        /// <summary>
        /// 检查名称中不含上级目录
        /// </summary>
        private static void CheckName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            // Each segment between slashes or backslashes is checked on its own. A lone "."
            // passes, while ".." or "..." throws: "a/../b" throws at its middle segment.
            foreach (var segment in name.Split('/', '\\'))
            {
                var t = segment.Trim();
                if (t.Length > 1 && t.Trim('.').Length == 0)
                {
                    throw new Exception("无效的文件名称！");
                }
            }
        }

        /// <summary>
        /// 清理临时目录
        /// </summary>
        /// <param name="expire">过期小时数</param>
        public static void ClearTemp(int expire,bool async=true)
        {
            // Zero or a negative value falls back to 10 hours.
            if (expire <= 0)
            {
                expire = 10;
            }
            // The time is captured before the action is built, so a background run measures age
            // from the moment of the call.
            DateTime nowDate = DateTime.Now;
            Action action = () =>
            {
                var list = IOHelper.DirectoryList("/upload/~temp/");
                foreach (ValsaLia.Utils.DirectoryItemInfo item in list)
                {
                    if ((nowDate - item.CreationTime).TotalHours > expire)
                    {
                        // Type 1 items are deleted as files; any other item is cast to
                        // DirectoryInfo and deleted recursively.
                        if (item.Type == 1)
                        {
                            item.FileSystemInfo.Delete();
                        }
                        else
                        {
                            (item.FileSystemInfo as DirectoryInfo).Delete(true);
                        }
                    }
                }
            };
            if (async)
            {
                // BeginInvoke runs the cleanup on a background thread with no callback. The caller
                // returns at once and never sees the outcome.
                action.BeginInvoke(null, null);
            }
            else
            {
                action.Invoke();

            }
        }
    }
}
