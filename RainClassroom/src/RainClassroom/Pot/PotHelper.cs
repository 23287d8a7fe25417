using System;
using System.Diagnostics;
using System.IO;
using Rain.Conf;

namespace RainClassroom.Pot
{
    /// <summary>
    /// The pen-and-board helper program (UIPaint.exe) installed with the program.
    /// </summary>
    public static class PotHelper
    {
        public static bool IsPotSupported
        {
            get { return FuncStatus.IsPotSupported; }
        }

        /// <summary>
        /// Starts the helper from its folder and returns its process id, or -1.
        /// </summary>
        public static int StartPotExe()
        {
            string exe = FuncStatus.PotExePath;
            if (!File.Exists(exe))
            {
                Globals.ThisAddIn.log("Pot helper not installed.", Config.LogLevel.WARN);
                return -1;
            }
            try
            {
                Process proc = Process.Start(new ProcessStartInfo(exe) { WorkingDirectory = Path.GetDirectoryName(exe), UseShellExecute = false });
                return proc == null ? -1 : proc.Id;
            }
            catch (Exception ex)
            {
                Globals.ThisAddIn.log("Start pot helper failed. " + ex.ToString(), Config.LogLevel.ERROR);
                return -1;
            }
        }
    }
}
