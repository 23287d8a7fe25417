using System;
using System.IO;

namespace RainUtils
{
    /// <summary>
    /// File-system places the program and its add-ins share.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// The folder the log files go to, under the user's local application data. It is created
        /// when missing; if that fails the path is still returned and callers check that it exists.
        /// </summary>
        public static string GetLogDirectory()
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RainClassroom", "Logs");
            try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            catch { }
            return dir;
        }
    }
}
