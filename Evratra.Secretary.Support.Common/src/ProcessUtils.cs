/*
 * Starts processes, waits for them, finds them and kills them. Lookups go through
 * GetProcessesByName, which matches the process name without its extension. When several processes
 * match, only the first one returned is used.
 */
namespace Evratra.Secretary.Support.Common
{
    using System.Diagnostics;

    public class ProcessUtils
    {
        public static void RunProcess(string name, string para)
        {
            Process p = new Process();
            p.StartInfo.FileName = name;
            // A null argument string becomes empty.
            p.StartInfo.Arguments = para ?? "";
            p.Start();
        }

        public static int RunAndWaitProcess(string name, string para, int timeout)
        {
            Process p = new Process();
            p.StartInfo.FileName = name;
            p.StartInfo.Arguments = para ?? "";
            p.Start();
            // -1 when the process is still running at the timeout
            return p.WaitForExit(timeout) ? p.ExitCode : -1;
        }

        public static void KillProcess(string name, int timeout)
        {
            Process[] processes = Process.GetProcessesByName(name);

            if (processes.Length > 0)
            {
                // Only the first match is killed. The wait is capped at timeout milliseconds, and
                // whether the process actually exited is not reported.
                processes[0].Kill();
                processes[0].WaitForExit(timeout);
            }
        }

        public static bool ExistProcess(string name)
        {
            Process[] processes = Process.GetProcessesByName(name);

            return (processes.Length > 0);            
        }

        public static Process GetProcess(string name)
        {
            Process[] processes = Process.GetProcessesByName(name);

            if (processes.Length > 0)
            {
                return processes[0];
            }
            else
            {
                // Returns null when no process has that name.
                return null;
            }
        }

    }
}
