using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using MTPOPublisher;

namespace MTPO
{
    /// <summary>
    /// Timer Class to terminate a running office process after a set period
    /// </summary>
    public class TerminationTimer
    {
        /// <summary>
        /// Processes hashmap for TerminationTimer class
        /// </summary>
        static private Hashtable processes;

        /// <summary>
        /// DllImport for GetWindowThreadProcessId method
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetWindowThreadProcessId(int hWnd, out int lpdwProcessId);

        /// <summary>
        /// The System.Threading.Timer created in Run fires this callback immediately once with a
        /// due time of zero. That first tick only arms the timer by setting enabled. The kill
        /// happens on the next tick, one full period later.
        /// </summary>
        private void TimeoutCallback(object o)
        {
            try
            {
                // enabled starts false for every new instance. So the first callback can never
                // kill, whatever the timing.
                if (this.enabled)
                {
                    this.Kill();
                }
                else
                {
                    this.enabled = true;
                }
            }
            catch (Exception)
            {
                // Any failure inside the callback is rethrown as TimeOutException on the timer's
                // thread-pool thread, not on the thread that called Run.
                throw new TimeOutException("timeout");
            }
        }

        /// <summary>
        /// Enabled property for TerminationTimer class
        /// </summary>
        private bool enabled { get; set; }

        /// <summary>
        /// The timer started by Run, held so that it is not collected while the conversion runs
        /// </summary>
        private System.Threading.Timer timer;

        /// <summary>
        /// Public Killed flag for TerminationTimer class
        /// </summary>
        public bool killed { get; set; }

        /// <summary>
        /// Public PID flag for TerminationTimer class
        /// </summary>
        public static int pid { get; set; }

        /// <summary>
        /// Public flag for MS Word for TerminationTimer class
        /// </summary>
        public bool isWord { get; set;}

        /// <summary>
        /// Public flag for MS Excel for TerminationTimer class
        /// </summary>
        public bool isExcel { get; set;}

        /// <summary>
        /// Public flag for MS PowerPoint for TerminationTimer class
        /// </summary>
        public bool isPowerPoint { get; set;}

        /// <summary>
        /// Public flag for MS Visio for TerminationTimer class
        /// </summary>
        public bool isVisio { get; set;}


        /// <summary>
        /// Public flag for MS Publisher for TerminationTimer class
        /// </summary>
        public bool isPublisher { get; set;}

        /// <summary>
        /// Public flag for MS Project for TerminationTimer class
        /// </summary>
        public bool isProject { get; set;}



        /// <summary>
        /// Public constructor for TerminationTimer class
        /// </summary>
        public TerminationTimer()
        {
            // The process table is static and shared by all instances, so each new timer discards
            // the snapshot taken by the previous one. A null table is the signal that Kill must do
            // nothing.
            processes = new Hashtable();
            this.killed = false;
            // pid is static too. A fresh timer forgets any process chosen for an earlier document,
            // and -1 keeps Kill from touching anything until SetProcess picks a process.
            TerminationTimer.pid = -1;
        }

        /// <summary>
        /// Finalizer for TerminationTimer class
        /// </summary>
        ~TerminationTimer()
        {
            // The finalizer runs Kill as well, so a timer that is collected while a process is
            // still recorded may end that process.
            this.Kill();
        }

        /// <summary>
        /// Sets the correct process
        /// </summary>
        /// <param name="hwnd">The HWND.</param>
        public static void SetProcess(int hwnd)
        {
            // GetWindowThreadProcessId writes the owning process id of the window handle into id.
            // The returned thread id is ignored.
            int id = 0;
            GetWindowThreadProcessId(hwnd, out id);
            pid = id;

            MTPOfficeLib.LogToDebugWindow("Process " + pid + " ...");
        }

        /// <summary>
        /// Sets the correct process
        /// </summary>
        /// <param name="name">The name.</param>
        public static void SetProcess(string name)
        {
            // The snapshot taken by Init holds every process of the suite that already ran before
            // the conversion. Any process of this name that is not in the snapshot was started
            // afterwards and is taken as the one to watch.
            Process[] processList = Process.GetProcessesByName(name);
            var found = false;

            foreach (Process p in processList)
            {
                // This runs straight after the static table may have been set to null by an
                // earlier ambiguous call or by Kill. It relies on Init having filled a live table
                // first.
                if (!processes.ContainsKey(p.Id))
                {
                    if (!found)
                    {
                        pid = p.Id;
                        found = true;
                    }
                    else
                    {
                        // More than one new process means the target cannot be told apart. pid
                        // becomes -1 and the table becomes null, which turns every later Kill into
                        // a no-op rather than risking the wrong process.
                        MTPOfficeLib.LogToDebugWindow("Process " + name + " not clearly...");
                        pid = -1;
                        processes = null;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Kill class method for TerminationTimer class
        /// </summary>
        public void Kill()
        {
            try
            {
                // A null table means Kill has already run, or the target was ambiguous. Either way
                // nothing is killed, so Kill acts at most once per Init.
                if (processes == null)
                {
                    return;
                }

                // Only a positive pid is acted on, so the -1 default set by the constructor and by
                // an ambiguous SetProcess is skipped.
                if (pid > 0)
                {
                    Process process = Process.GetProcessById(pid);

                    if (!process.HasExited)
                    {
                        MTPOfficeLib.LogToDebugWindow("Killing " + pid + " ...");
                        process.Kill();
                        // Waits at most 5000 ms for the process to exit after Kill. killed is set
                        // even if the wait times out, and Main reads killed to report a timeout.
                        process.WaitForExit(5000);
                        this.killed = true;
                    }
                }

                // Clearing the table here makes any further callback or finalizer call return
                // early.
                processes = null;
            }
            catch (Exception ex)
            {
                // Failures such as a pid that no longer exists are only logged. The killed flag
                // then stays false.
                MTPOfficeLib.LogToDebugWindow("Kill failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Init method collects running office processes.        
        /// </summary>
        public void Init()
        {
            // Each enabled suite adds its running processes to the same table, keyed by process
            // id. The stored counter value is never read; only key membership matters.
            if (isWord)
            {
                int i = 0;
                Process[] processList = Process.GetProcessesByName("winword");
                foreach (Process p in processList)
                {
                    processes.Add(p.Id, i);
                    i++;
                }
            }
            if (isExcel)
            {
                int i = 0;
                Process[] processList = Process.GetProcessesByName("excel");
                foreach (Process p in processList)
                {
                    processes.Add(p.Id, i);
                    i++;
                }
            }
            if (isPowerPoint)
            {
                int i = 0;
                Process[] processList = Process.GetProcessesByName("powerpnt");
                foreach (Process p in processList)
                {
                    processes.Add(p.Id, i);
                    i++;
                }
            }
            if (isVisio)
            {
                int i = 0;
                Process[] processList = Process.GetProcessesByName("visio");
                foreach (Process p in processList)
                {
                    processes.Add(p.Id, i);
                    i++;
                }
            }
            if (isPublisher)
            {
                int i = 0;
                Process[] processList = Process.GetProcessesByName("mspub");
                foreach (Process p in processList)
                {
                    processes.Add(p.Id, i);
                    i++;
                }
            }
            if (isProject)
            {
                int i = 0;
                Process[] processList = Process.GetProcessesByName("winproj");
                foreach (Process p in processList)
                {
                    processes.Add(p.Id, i);
                    i++;
                }
            }
        }

        /// <summary>
        /// Run class method for TerminationTimer class
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        public void Run(int timeout)
        {
            // Timeouts below 5 seconds, including the -1 "not set" value and 0, disable the timer
            // entirely.
            if (timeout == -1 || timeout == 0 || timeout < 5)
            {
                return;
            }
            MTPOfficeLib.LogToDebugWindow("Running timer");
            // The period is the timeout minus 10 seconds, and at least 1 second. For example,
            // -T 70 gives ticks at 0 s (arm) and 60 s (kill), and -T 5 at 0 s and 1 s. Nothing
            // here cancels the timer after a successful conversion.
            this.timer = new System.Threading.Timer(new System.Threading.TimerCallback(this.TimeoutCallback), null, 0, Math.Max(timeout - 10, 1) * 1000);
        }
    }
}
