/*
 * Runs external programs with redirected standard streams and uses this to import SQL script files
 * through sqlcmd.exe. Both RunCmd overloads turn off UseShellExecute and redirect all three
 * streams on the caller's ProcessStartInfo. Each then sends "exit" on standard input, waits for
 * the process and closes it. One overload returns the captured output and error text, and the
 * other drains and discards them. SqlCmd maps and checks the script path, builds a quoted sqlcmd
 * argument string and turns any standard-error text into an exception.
 */
using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace ValsaLia.Utils
{
    public class CmdHelper
    {

        /// <summary>
        /// 执行cmd
        /// </summary>
        /// <param name="processStartInfo">实际状态</param>
        /// <param name="outPut">输出结果</param>
        /// <param name="error">输出失败信息</param>
        public static void RunCmd(ProcessStartInfo processStartInfo, out string outPut, out string error)
        {
            Process process = new Process();
            // Redirection requires UseShellExecute to be false. The ProcessStartInfo passed in is
            // changed in place.
            processStartInfo.UseShellExecute = false;
            processStartInfo.RedirectStandardInput = true;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.RedirectStandardError = true;
            outPut = null;
            error = null;
            process.StartInfo = processStartInfo;
            try
            {
                process.Start();
                // Writing "exit" lets a program that reads commands from standard input, such as a
                // command shell, end instead of waiting for more input.
                process.StandardInput.WriteLine("exit");
                // Standard error is read asynchronously while standard output is read to the end
                // on this thread. This way neither pipe can fill up and block the child while the
                // other one is being read.
                var errorTask = process.StandardError.ReadToEndAsync();
                outPut = process.StandardOutput.ReadToEnd();
                error = errorTask.Result;
                process.WaitForExit();
            }
            catch(Exception ex)
            {
                // Only the message is carried over; the original exception type and stack trace
                // are not kept.
                throw new Exception(ex.Message);
            }
            finally
            {
                // Runs whether or not starting or reading failed, and releases the process handle.
                process.Close();
                process = null;
            }
        }

        /// <summary>
        /// 执行cmd
        /// </summary>
        /// <param name="processStartInfo">实际状态</param>
        public static void RunCmd(ProcessStartInfo processStartInfo)
        {
            Process process = new Process();
            processStartInfo.UseShellExecute = false;
            processStartInfo.RedirectStandardInput = true;
            processStartInfo.RedirectStandardOutput = true;
            processStartInfo.RedirectStandardError = true;
            process.StartInfo = processStartInfo;
            try
            {
                process.Start();
                // No handlers are attached to the data events here, so the asynchronous reads only
                // drain the pipes and the text is discarded.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.StandardInput.WriteLine("exit");
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                process.Close();
                process = null;
            }
        }


        /// <summary>
        /// 数据库SQL文件导入
        /// </summary>
        /// <param name="serverName">服务器名称</param>
        /// <param name="databaseName">数据库名称</param>
        /// <param name="user">登录名</param>
        /// <param name="password">登录密码</param>
        /// <param name="sqlFile">SQL文件</param>
        public static void SqlCmd(string serverName, string databaseName, string user, string password, string sqlFile)
        {
            sqlFile = IOHelper.MapPath(sqlFile);
            if (IOHelper.FileIsExists(sqlFile))
            {
                // Each value goes through QuoteArgument, so spaces or quotes in names and paths
                // stay inside one argument.
                string cmdString = string.Format(" -S {0} -d {1} -i {2}", QuoteArgument(serverName), QuoteArgument(databaseName), QuoteArgument(sqlFile));
                // The SQL authentication flags are added only when both user and password are
                // non-null. Otherwise sqlcmd falls back to its default, a trusted Windows login.
                if (user != null && password != null)
                {
                    cmdString += string.Format(" -U {0} -P {1}", QuoteArgument(user), QuoteArgument(password));
                }
                // -x turns off sqlcmd variable substitution, so any $(...) text in the script is
                // passed through literally.
                cmdString += " -x";
                // -r0 sends error messages of severity 11 or higher to standard error.
                cmdString += " -r0";
                string outPut;
                string error;
                ProcessStartInfo processStartInfo = new ProcessStartInfo { FileName = "sqlcmd.exe", Arguments = cmdString };
                CmdHelper.RunCmd(processStartInfo, out outPut, out error);
                // Any non-empty error text counts as a failed import and becomes the exception
                // message.
                if (!string.IsNullOrEmpty(error))
                {
                    throw new Exception(error);
                }
            }
            else
            {
                throw new Exception(sqlFile + "路径不存在!");
            }
        }

        /// <summary>
        /// 将参数加引号，作为单个命令行参数传递
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
            {
                return "\"\"";
            }
            // Follows the Windows command-line parsing convention: backslashes before a quote are
            // doubled and the quote itself is escaped, so a"b becomes a\"b.
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            // Trailing backslashes are doubled so that the closing quote added below is not read
            // as escaped. For example, C:\dir\ becomes "C:\dir\\".
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }
    }
}
