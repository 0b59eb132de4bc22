namespace Evratra.Secretary.BlackBox
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// The program's log: timestamped, levelled lines appended to one file a day inside the log folder.
    /// Files are named by date so that a folder listing is in the order they were written.
    /// Safe from any thread and never throws.
    /// </summary>
    public static class LLog
    {
        private static readonly object sync = new object();
        private static string logDir;

        public static void Initialize(string logPath)
        {
            try
            {
                Directory.CreateDirectory(logPath);
                logDir = logPath;
            }
            catch
            {
                logDir = null;
            }
        }

        public static void Trace(string message)
        {
            Write("TRACE", message);
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Fatal(string message)
        {
            Write("FATAL", message);
        }

        public static void ErrorException(string message, Exception ex)
        {
            Write("ERROR", message + Environment.NewLine + ex);
        }

        private static void Write(string level, string message)
        {
            try
            {
                if (logDir == null)
                {
                    return;
                }
                DateTime now = DateTime.Now;
                string line = now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " " + message + Environment.NewLine;
                byte[] bytes = Encoding.UTF8.GetBytes(line);
                lock (sync)
                {
                    // opened per write: the Support program reads and zips the same folder while the program runs
                    using (FileStream fs = new FileStream(Path.Combine(logDir, now.ToString("yyyyMMdd") + ".log"),
                        FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                    {
                        fs.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
