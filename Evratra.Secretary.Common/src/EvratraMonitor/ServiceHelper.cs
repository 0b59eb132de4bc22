namespace Evratra.Secretary.EvratraMonitor.Service
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;

    /// <summary>
    /// What the monitor service and its client share: the debug switch, the list encoding and the pipe writes.
    /// Every message is UTF-8 in a byte-mode pipe, one message per connection: the writer connects, writes and closes.
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// The command-line switch that runs the service in-process instead of under a service manager.
        /// </summary>
        public const string DebugSwitch = "-debug";

        internal static readonly Encoding Utf8 = new UTF8Encoding(false);

        public static bool IsDebug
        {
            get
            {
                foreach (string arg in Environment.GetCommandLineArgs())
                {
                    if (string.Equals(arg, DebugSwitch, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(arg, "/debug", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Sends a reply to the client that waits on the reply pipe; gives up after two seconds.
        /// </summary>
        public static void ServerWriteToClient(string reply)
        {
            WriteToPipe(MonitorStr.EvratraMonitorClientPipe, reply, 2000);
        }

        internal static void WriteToPipe(string pipeName, string text, int timeout)
        {
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
            {
                pipe.Connect(timeout);
                byte[] bytes = Utf8.GetBytes(text);
                pipe.Write(bytes, 0, bytes.Length);
                pipe.Flush();
            }
        }

        /// <summary>
        /// "count;" followed by "length:item" for each item, so items may hold any text and the empty list is "0;".
        /// </summary>
        public static string Encode(List<string> items)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(items.Count).Append(';');
            foreach (string item in items)
            {
                sb.Append(item.Length).Append(':').Append(item);
            }
            return sb.ToString();
        }

        public static List<string> Decode(string text)
        {
            int pos = text.IndexOf(';');
            int count = int.Parse(text.Substring(0, pos));
            List<string> items = new List<string>();
            pos++;
            for (int i = 0; i < count; i++)
            {
                int colon = text.IndexOf(':', pos);
                int length = int.Parse(text.Substring(pos, colon - pos));
                items.Add(text.Substring(colon + 1, length));
                pos = colon + 1 + length;
            }
            return items;
        }
    }
}
