using System;
using System.IO;

namespace Hymn.Utils
{
    public class LogUtils
    {
        private static string path;
        static LogUtils()
        {
            do
            {
                // Settings.PersonalPath is read once here; all log writes go to crash.log in that
                // folder.
                path = Path.Combine(Settings.PersonalPath, "crash.log");
                var  info = new FileInfo(path);
                //文件过大则删除
                if (info.Exists && info.Length > 1048576)
                {
                    info.Delete();
                    break;
                }
            }
            while (false);
        }

        /// <summary>
        /// Debug, Info, Warn and Fatal discard their messages; only Error and Write reach the file.
        /// </summary>
        public static void Debug(string msg)
        {
        }
        public static void Info(string msg)
        {
        }
        public static void Warn(string msg)
        {
        }
        public static void Error(string msg, Exception ex)
        {
            try
            {
                // Opens the file for appending for each call; write failures are swallowed so
                // logging never throws to the caller.
                var sw = new StreamWriter(path, true);
                sw.WriteLine($"{DateTime.Now} {msg} Exception：{ex.Message}");
                sw.WriteLine(ex.StackTrace);
                sw.Close();
            }
            catch (Exception) { }
        }
        public static void Fatal(string msg)
        {
        }

        public static void Write(string msg)
        {
            try
            {
                var sw = new StreamWriter(path, true);
                sw.WriteLine(msg);
                sw.Close();
            }
            catch (Exception) { }
        }
    }
}
