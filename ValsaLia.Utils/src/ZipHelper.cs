/*
 * Builds zip archives from files and directory trees and extracts them again using SharpZipLib,
 * with every path first resolved through IOHelper.MapPath. Entry names come from cutting the
 * archive's own directory out of each source's full path, and directories are walked recursively
 * with that directory carried along so nested names stay relative to it. Extraction resolves each
 * entry against the target directory and skips any entry whose resolved path falls outside it, and
 * it can leave existing files untouched.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValsaLia.Utils
{
    public class ZipHelper
    {

        /// <summary>
        /// 压缩文件或目录
        /// </summary>
        /// <param name="compressPath">压缩路径：压缩文件夹则支持绝对路径，并把整个文件夹压缩进zip,压缩文件则只支持虚拟路径</param>
        /// <param name="zipPath">zip路径：支持虚拟路径</param>
        /// <param name="comment">注释</param>
        /// <param name="password">密码</param>
        /// <param name="compressionLevel">压缩级别</param>
        /// <returns></returns>
        public static bool Compress(string compressPath, string zipPath, string comment = null, string password = null, int compressionLevel = 6)
        {
            // Wraps the single path in a list and forwards to the list overload.
            return Compress(new List<string>() { compressPath }, zipPath, comment, password, compressionLevel);
        }


        /// <summary>
        /// 压缩多个文件或文件夹
        /// </summary>
        /// <param name="sourceList">路径列表</param>
        /// <param name="zipFilePath">zip路径</param>
        /// <param name="comment">注释</param>
        /// <param name="password">密码</param>
        /// <param name="compressionLevel">压缩级别</param>
        /// <returns></returns>
        public static bool Compress(IEnumerable<string> sourceList, string zipFilePath, string comment = null, string password = null, int compressionLevel = 6)
        {
            // An empty source list returns false; otherwise the method returns true or throws,
            // since every failure below is rethrown wrapped.
            bool success = false;
            if (sourceList.Count() == 0)
            {
                return false;
            }
            try
            {
                // The archive's directory is created if missing, and File.Create replaces any
                // archive already at that path.
                zipFilePath = IOHelper.MapPath(zipFilePath);
                string zipDirectory = Path.GetDirectoryName(zipFilePath);
                if (!Directory.Exists(zipDirectory))
                {
                    Directory.CreateDirectory(zipDirectory);
                }
                using (ZipOutputStream s = new ZipOutputStream(File.Create(zipFilePath)))
                {
                    s.Password = password;
                    s.SetComment(comment);
                    // SharpZipLib compression levels run from 0 (store) to 9 (best); the default 6
                    // balances speed and size.
                    s.SetLevel(compressionLevel);

                    foreach (string sourcePath in sourceList)
                    {
                        string sourceFullPath = IOHelper.MapPath(sourcePath);
                        if (File.Exists(sourceFullPath))
                        {
                            FileInfo fileInfo = new FileInfo(sourceFullPath);
                            using (FileStream fileStream = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                // Every occurrence of the archive directory is removed from the
                                // source path: archive C:\out\a.zip and file C:\out\docs\x.txt
                                // give the name \docs\x.txt. A source outside that directory keeps
                                // its full path as the name.
                                ZipEntry entry = new ZipEntry(sourceFullPath.Replace(zipDirectory, ""));
                                entry.DateTime = fileInfo.LastWriteTime;
                                entry.Size = fileStream.Length;
                                s.PutNextEntry(entry);
                                int sourceBytes = 0;
                                // The buffer holds the whole file, so the first read normally
                                // fills it; the loop then reads once more, gets 0 and stops. An
                                // empty file reads 0 at once and ends the loop.
                                byte[] buffer = new byte[fileStream.Length];
                                int dataLen = buffer.Count();
                                do
                                {
                                    sourceBytes = fileStream.Read(buffer, 0, dataLen);
                                    s.Write(buffer, 0, sourceBytes);

                                } while (sourceBytes == dataLen && sourceBytes > 0);
                                fileStream.Close();
                            }
                        }
                        else if (Directory.Exists(sourceFullPath))//如果是文件夹，则使用递归方法遍历目录中文件
                        {
                            // The trailing slash marks this entry as a directory in the archive
                            // before its contents are added. Paths that are neither a file nor a
                            // directory are passed over.
                            ZipEntry entry = new ZipEntry(sourceFullPath.Replace(zipDirectory, "") + "/");
                            s.PutNextEntry(entry);
                            CompressSetp(sourceFullPath, s, zipDirectory);
                        }
                    }
                    s.Flush();
                    // Finish writes the archive's central directory; it must run before the stream
                    // is closed or the zip is unreadable.
                    s.Finish();
                    s.Close();
                }
                success = true;
            }
            catch (Exception ex)
            {
                throw new Exception("压缩文件失败", ex);
            }
            return success;
        }
        /// <summary>
        /// parentPath stays the archive's directory through every recursion level, so nested entry
        /// names are cut relative to the same base.
        /// </summary>
        private static void CompressSetp(string strDirectory, ZipOutputStream s, string parentPath)
        {
            if (strDirectory[strDirectory.Length - 1] != Path.DirectorySeparatorChar)
            {
                strDirectory += Path.DirectorySeparatorChar;
            }

            ICSharpCode.SharpZipLib.Checksum.Crc32 crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();

            string[] filenames = Directory.GetFileSystemEntries(strDirectory);
            foreach (string file in filenames)// 遍历所有的文件和目录
            {
                // Subdirectories get their own slash-terminated entry and are then walked
                // recursively, so empty directories still appear in the archive.
                if (Directory.Exists(file))// 先当作目录处理如果存在这个目录就递归Copy该目录下面的文件
                {
                    ZipEntry entry = new ZipEntry(file.Replace(parentPath, "") + "/");
                    s.PutNextEntry(entry);
                    CompressSetp(file, s, parentPath);
                }
                else// 否则直接压缩文件
                {
                    //打开压缩文件 
                    using (FileStream fs = File.OpenRead(file))
                    {
                        byte[] buffer = new byte[fs.Length];
                        // The whole file is loaded in a single Read call before its entry is
                        // written, so file size is bounded by memory.
                        fs.Read(buffer, 0, buffer.Length);
                        ZipEntry entry = new ZipEntry(file.Replace(parentPath, ""));
                        // Files found inside directories are stamped with the current time, unlike
                        // top-level files, which keep their last write time.
                        entry.DateTime = DateTime.Now;
                        entry.Size = fs.Length;

                        fs.Close();

                        crc.Reset();
                        // The CRC and Size are set on the entry before PutNextEntry so the header
                        // carries them up front.
                        crc.Update(buffer);

                        entry.Crc = crc.Value;
                        s.PutNextEntry(entry);

                        s.Write(buffer, 0, buffer.Length);
                    }
                }
            }
        }
        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="zipFilePath">zip路径</param>
        /// <param name="toDirectory">解压路径</param>
        /// <param name="isOverride">是否替换</param>
        /// <returns>返回文件路径</returns>
        public static string DeCompress(string zipFilePath, string toDirectory, bool isOverride = true)
        {
            zipFilePath = IOHelper.MapPath(zipFilePath);
            if (!File.Exists(zipFilePath))
            {
                throw new FileNotFoundException("要解压的文件不存在", zipFilePath);
            }
            // A blank target extracts next to the archive into a folder named after it:
            // C:\data\pkg.zip goes to C:\data\pkg.
            if (string.IsNullOrWhiteSpace(toDirectory))
            {
                toDirectory = Path.GetDirectoryName(zipFilePath);
                string filename = Path.GetFileNameWithoutExtension(zipFilePath);
                toDirectory = Path.Combine(toDirectory, filename);
            }
            // The caller gets back the target path as it stood before the trailing separator and
            // slash conversion below.
            string originalToDirectory = toDirectory;
            switch (toDirectory[toDirectory.Length - 1])
            {
                case '/':
                    break;
                case '\\':
                    break;
                default:
                    toDirectory += Path.DirectorySeparatorChar;
                    break;
            }

            // Backslashes become forward slashes; DeCompressStep maps and normalizes the path
            // again before use.
            toDirectory = toDirectory.Replace("\\", "/");
            if (!Directory.Exists(toDirectory))
            {
                IOHelper.CreateDirectory(toDirectory);
            }
            DeCompressStep(zipFilePath, toDirectory, isOverride);

            return originalToDirectory;

        }

        /// <summary>
        /// 逐步解压zip包
        /// </summary>
        /// <param name="zipFilePath">zip完整路径</param>
        /// <param name="toDirectory">解压到的目录</param>
        /// <param name="isOverride">是否替换</param>
        private static void DeCompressStep(string zipFilePath, string toDirectory, bool isOverride)
        {
            toDirectory = IOHelper.MapPath(toDirectory);
            // basePath is the normalized target with exactly one trailing separator, the prefix
            // every extracted path must start with.
            string basePath = Path.GetFullPath(toDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            ZipInputStream zipInput = null;
            FileStream fsInput = null;
            try
            {
                fsInput = File.OpenRead(zipFilePath);
                zipInput = new ZipInputStream(fsInput);
                ZipEntry entry;
                while ((entry = zipInput.GetNextEntry()) != null)
                {
                    string name = entry.Name;
                    // GetFullPath collapses segments such as "..", so an entry named ../x.txt
                    // resolves to the target's parent and is skipped below.
                    string path = Path.GetFullPath(Path.Combine(toDirectory, name));
                    if (!IsInsideDirectory(path, basePath))
                    {
                        continue;
                    }

                    if (entry.IsDirectory)
                    {
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                    }
                    else if (isOverride || !IOHelper.FileIsExists(path))
                    {
                        string directory = Path.GetDirectoryName(path);
                        // Entries can appear without a preceding directory entry, so the file's
                        // parent folder is created on demand.
                        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }
                        using (FileStream writer = File.Create(path))
                        {
                            byte[] data = new byte[1024 * 10];
                            // Read returns data only for the current entry and 0 at its end, so
                            // the loop copies one file in 10 KB chunks.
                            int size = zipInput.Read(data, 0, data.Length);
                            while (size > 0)
                            {
                                writer.Write(data, 0, size);
                                size = zipInput.Read(data, 0, data.Length);
                            }
                        }
                    }


                }

            }
            catch
            {
                throw;
            }
            finally
            {
                // Both streams are closed in finally so the archive file is released even when
                // extraction throws.
                if (fsInput != null)
                {
                    fsInput.Close();
                    fsInput.Dispose();
                }
                if (zipInput != null)
                {
                    zipInput.Close();
                    zipInput.Dispose();
                }
            }
        }

        private static bool IsInsideDirectory(string fullPath, string basePath)
        {
            // Adding a separator lets the target folder itself match and stops sibling prefixes
            // from matching: with base C:\out\pkg\, C:\out\pkg passes but C:\out\pkg2\a.txt
            // becomes C:\out\pkg2\a.txt\ and fails. The comparison ignores case.
            string path = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return path.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
