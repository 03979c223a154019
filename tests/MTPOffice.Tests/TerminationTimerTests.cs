using System;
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

        /// <summary>
        /// Runs in an application domain of its own: the timer that Run starts is never stopped, and
        /// would go on killing the processes that later tests watch.
        /// </summary>
        public class Scenario : MarshalByRefObject
        {
            public void Run()
            {
                var before = StartFake("winword");
                try
                {
                    var timer = new TerminationTimer { isWord = true };
                    timer.Init();
                    var after = StartFake("winword");
                    TerminationTimer.SetProcess("winword");
                    Assert.Equal(after.Id, TerminationTimer.pid);

                    timer.Run(5);
                    Assert.True(after.WaitForExit(5000));
                    for (var i = 0; i < 20 && !timer.killed; i++)
                    {
                        Thread.Sleep(100);
                    }
                    Assert.True(timer.killed);
                    Assert.False(before.HasExited);
                }
                finally
                {
                    before.Kill();
                }
            }
        }

        [Fact]
        public void KillsOnlyTheProcessStartedAfterInit()
        {
            var domain = AppDomain.CreateDomain("timer", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                ((Scenario)domain.CreateInstanceAndUnwrap(typeof(Scenario).Assembly.FullName, typeof(Scenario).FullName)).Run();
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }
    }
}
