using System.Diagnostics;

namespace RainUtils
{
    /// <summary>
    /// Finding and ending processes of the program's own helpers.
    /// </summary>
    public static class ProcUtils
    {
        /// <summary>
        /// Ends every process with the given name (without ".exe") except the one whose id is
        /// exceptPid; -1 spares none. A process that cannot be ended is skipped.
        /// </summary>
        public static void KillProc(string procName, int exceptPid)
        {
            foreach (Process proc in Process.GetProcessesByName(procName))
            {
                try
                {
                    if (proc.Id != exceptPid)
                    {
                        proc.Kill();
                        proc.WaitForExit(3000);
                    }
                }
                catch { }
                finally
                {
                    proc.Dispose();
                }
            }
        }

        /// <summary>
        /// True while a process with this id is running.
        /// </summary>
        public static bool HasProc(int pid)
        {
            try
            {
                using (Process proc = Process.GetProcessById(pid))
                {
                    return !proc.HasExited;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
