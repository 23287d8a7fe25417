/*
 * Checks that ProcUtils.KillProc ends every running process with a given name except the id it
 * spares. Two copies of sleep are started under one temporary name, and HasProc confirms which
 * copies are still alive.
 */
using System;
using System.Diagnostics;
using System.IO;
using RainUtils;
using Xunit;

namespace RainData.Tests
{
    /// <summary>The program ends its helpers by name (the pen helper, an older instance) but spares one.</summary>
    public class ProcUtilsTests
    {
        [Fact]
        public void KillProcEndsEveryProcessOfTheNameButTheSpared()
        {
            // The name is built from this test process's id modulo 10000, so it stays short and
            // other programs are unlikely to share it.
            string name = "rainproc" + Process.GetCurrentProcess().Id % 10000;
            string exe = Path.Combine(Path.GetTempPath(), name);
            File.Copy("/bin/sleep", exe, true);
            Process spared = Process.Start(exe, "30"), other = Process.Start(exe, "30");
            try
            {
                ProcUtils.KillProc(name, spared.Id);
                Assert.False(ProcUtils.HasProc(other.Id));
                Assert.True(ProcUtils.HasProc(spared.Id));

                // No process has id -1, so this call spares nothing and the surviving copy ends
                // too.
                ProcUtils.KillProc(name, -1);
                Assert.False(ProcUtils.HasProc(spared.Id));
            }
            finally
            {
                // Ends any copy that is still running, even after an assertion fails, so the
                // temporary executable is free to delete.
                foreach (Process p in new[] { spared, other })
                {
                    if (!p.HasExited) p.Kill();
                }
                File.Delete(exe);
            }
        }
    }
}
