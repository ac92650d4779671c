using System;
using System.IO;

namespace CyriFen
{
    /// <summary>Text logs: one file a day (yyyyMMdd.txt) in a folder under the program's base directory.</summary>
    public class Log
    {
        static readonly object sync = new object();

        public static void WriteSysLog(string text)
        {
            WriteSysLog("Temp", text);
        }

        public static void WriteSysLog(string folder, string text)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar));
            lock (sync)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + text + Environment.NewLine);
            }
        }

        public static void WriteLog(string folder, string text)
        {
            WriteSysLog(folder, text);
        }
    }
}
