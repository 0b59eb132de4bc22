/*
 * Parses the command line into flags that decide what the program shows. The parsing happens once,
 * in the static constructor that runs on first use of the class. Only the first argument is read,
 * and no argument means showing updates. A report message may be packed into that argument; when
 * none is given, a placeholder is used. HasExistingInstance answers whether an update copier, or
 * another copy of this program under the same Windows user, is already running, and reads process
 * owners through WMI.
 */
using System;

using System.Diagnostics;
using System.Management;

namespace Evratra.Secretary.Support
{
    public static class SupportArgs
    {
        static SupportArgs()
        {
            // Processing Args
            String[] args = Environment.GetCommandLineArgs();
            if (args.Length > 1)
            {
                // Only exact switches match here, so an unknown switch sets no flag.
                switch (args[1])
                {
                    case "-d": ShowUpdates = true; break;
                    case "-rs": RollbackSuccessful = true; break;
                    case "-r": ShowReport = true; break;
                    case "-s": UpdateSuccessful = true; break;
                    case "-t": Test = true; break;
                }
                // For example, -r|disk full|log text sets ShowReport, with "disk full" and "log
                // text" on two lines as the message. A bare -r leaves the message empty.
                if (args[1].StartsWith("-r|"))
                {
                    ShowReport = true;
                    // -r|"message"|"log" from AppError: the log goes into the report after the message
                    string[] report = args[1].Split(new char[] {'|'});
                    ReportMessage = String.Join("\r\n", report, 1, report.Length - 1);
                }
            }
            else
            {
                // Nothing passed into
                // Defaults to showing updates
                ShowUpdates = true;
            }

            // Process Report Message
            if (ReportMessage == null || ReportMessage == "")
            {
                // This is placeholder text for the report box. App uses ToClearReportMessage to
                // treat such a report as empty when another instance is running.
                ReportMessage = "Please describe any problems here";
                ToClearReportMessage = true;
            }
        }




        public static Boolean ShowUpdates { get; set; }
        public static Boolean ShowReport { get; set; }
        public static string ReportMessage { get; set; }
        public static Boolean ToClearReportMessage { get; set; }
        public static Boolean UpdateSuccessful { get; set; }
        public static Boolean RollbackSuccessful { get; set; }
        public static Boolean Test { get; set; }

        public static Boolean HasExistingInstance
        {
            get
            {
                // Check UpdateCopier
                Process[] copierProcesses = Process.GetProcessesByName("Evratra.Secretary.UpdateRollbackCopier");
                // A running copier counts as an existing instance by itself, whoever owns it.
                if (copierProcesses.Length > 0) return true;

                // Check against self
                Process currentProcess = Process.GetCurrentProcess();
                string owner = GetProcessOwner(currentProcess.Id);

                Process[] processes = Process.GetProcessesByName("Secretary.Support");
                foreach (Process process in processes)
                {
                    // The current process is this one, so ignore it
                    if (process.Id != currentProcess.Id && GetProcessOwner(process.Id).Equals(owner, StringComparison.InvariantCultureIgnoreCase)) return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Asks WMI for the owner of the process. A non-zero GetOwner result, a process that has
        /// gone, or any WMI error gives an empty string.
        /// </summary>
        private static string GetProcessOwner(int processId)
        {
            string query = "Select * From Win32_Process Where ProcessID = " + processId;
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);

            try
            {
                using ManagementObjectCollection processList = searcher.Get();

                foreach (ManagementObject obj in processList)
                {
                    using (obj)
                    {
                        // GetOwner fills its first out argument with the user name, so a one-slot
                        // array is passed in and read back.
                        string[] argList = new string[] { string.Empty };
                        int returnVal = Convert.ToInt32(obj.InvokeMethod("GetOwner", argList));

                        if (returnVal == 0)
                        {
                            return argList[0];
                        }
                    }
                }
            }
            catch (Exception) { }

            return "";
        }


    }
}
