using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace MTPO.Tests
{
    public class TerminationTimerTests
    {
        /// <summary>
        /// Starts a copy of sleep under an Office process name.
        /// </summary>
        public static Process StartFake(string name)
        {
            var program = Path.Combine(Support.NewFolder(), name);
            File.Copy("/bin/sleep", program);
            Support.Run("chmod", "+x \"" + program + "\"");
            return Process.Start(new ProcessStartInfo(program, "60") { UseShellExecute = false });
        }

        [Fact]
        public void KillsOnlyTheProcessStartedAfterInit()
        {
            var before = StartFake("winword");
            try
            {
                var timer = new TerminationTimer { isWord = true };
                timer.Init();
                var after = StartFake("winword");
                TerminationTimer.SetProcess("winword");
                Assert.Equal(after.Id, TerminationTimer.pid);

                timer.Run(11);
                Assert.True(after.WaitForExit(5000));
                for (var i = 0; i < 20 && !timer.killed; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.True(timer.killed);
                Assert.False(before.HasExited);
                // Its finalizer would act on the process table of a later test's timer.
                System.GC.SuppressFinalize(timer);
            }
            finally
            {
                before.Kill();
            }
        }
    }
}
