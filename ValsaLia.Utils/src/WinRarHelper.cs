/*
 * Drives the WinRAR command-line executable, found through the Windows registry, to create zip
 * archives and to extract archives. Both operations map the archive path, split it into a folder
 * and a file name, and run WinRAR from that folder through CmdHelper.RunCmd, so the archive name
 * in the arguments is relative. DeCompress switches to ZipHelper when WinRAR is not registered.
 * Non-empty error output from RunCmd is raised as an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace ValsaLia.Utils
{
    public class WinRarHelper
    {
        /// <summary>
        /// 判断操作系统是否存在WinRar,如果存在,返回WinRar文件路径
        /// </summary>
        /// <param name="winRarPath"></param>
        /// <returns></returns>
        private static bool ExistsWinRar(out string winRarPath)
        {
            winRarPath = "";
            // The App Paths entry's default value holds the executable path; a missing key means
            // WinRAR is not registered.
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\WinRAR.exe");
            if (regKey == null)
            {
                return false;
            }

            winRarPath = regKey.GetValue("").ToString();
            regKey.Close();
            return !string.IsNullOrEmpty(winRarPath);//返回假当前系统没有安装WinRAR
        }

        public static void Compress(string compressPath, string zipPath)
        {
            try
            {
                // Only the archive path is mapped; compressPath is passed as given and, if
                // relative, resolves against the working directory set below.
                zipPath = IOHelper.MapPath(zipPath);
                //压缩后的文件名
                var zipFileName = Path.GetFileName(zipPath);
                //压缩后文件保存位置
                var zipDirectory = zipPath.Replace(zipFileName, "");
                string processFilePath;
                // The result is not checked here, so Compress always uses whatever path the
                // registry gave.
                ExistsWinRar(out processFilePath);

                // In WinRAR's switches, "a" adds to an archive, -afzip selects zip format, -m2
                // sets the compression level and -ep1 drops the base folder from stored names.
                var processArg = $@"a -afzip -m2 -ep1 ""{zipFileName}"" ""{compressPath}""";
                CmdHelper.RunCmd(new ProcessStartInfo
                {
                    FileName = processFilePath,
                    Arguments = processArg,
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = zipDirectory,
                    CreateNoWindow = false
                }, out var output, out var errput);

                // Any error text from the process aborts the call, even if an archive was written.
                if (!string.IsNullOrEmpty(errput))
                {
                    throw new Exception(errput);
                }

              
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 如果存在WinRar就使用WinRar,不存在的时候,使用ICSharpCode.SharpZipLib.dll 解压
        /// </summary>
        /// <param name="zipPath"></param>
        /// <param name="deDirectory"></param>
        public static void DeCompress(string zipPath, string deDirectory)
        {
            try
            {
                zipPath = IOHelper.MapPath(zipPath);
                //压缩后的文件名，winRar解压需要相对路径
                var zipFileName = Path.GetFileName(zipPath);
                //压缩后文件保存位置
                var zipDirectory = zipPath.Replace(zipFileName, "");
                string processFilePath;
                // The fallback gets the mapped archive path and the target folder, so extraction
                // still happens without WinRAR.
                if (!ExistsWinRar(out processFilePath))
                {
                    ZipHelper.DeCompress(zipPath, deDirectory, true);
                    return;
                }

                // The target folder is created first so that WinRAR extracts into an existing
                // directory.
                if (!Directory.Exists(deDirectory))
                {
                    IOHelper.CreateDirectory(deDirectory);
                }

                // Arguments are quoted so paths with spaces stay whole; -y
                // answers yes to all prompts, overwriting existing files.
                var processArg = $@"x ""{zipFileName}"" ""{deDirectory}"" -y";
                CmdHelper.RunCmd(new ProcessStartInfo
                {
                    FileName = processFilePath,
                    Arguments = processArg,
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = zipDirectory,
                    CreateNoWindow = false
                }, out var output, out var errput);
                if (!string.IsNullOrEmpty(errput))
                {
                    throw new Exception(errput);
                }

               
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
