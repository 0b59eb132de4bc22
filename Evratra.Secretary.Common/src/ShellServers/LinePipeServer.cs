namespace AbstractShellPipeServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;
    using System.Threading;
    using Evratra.Secretary.BlackBox;

    /// <summary>
    /// The named-pipe loop under the shell and browser servers. Their clients (Explorer's shell extension,
    /// the browser add-on) are outside programs, so the line format is set here:
    /// byte mode, UTF-8 text, lines ending in LF (CR LF is read too). A request is the verb line (the name of
    /// the server method, e.g. "IsInSight"), one line per argument (a path, or a URL), then an empty line.
    /// The reply is one line: "1" for true or done, "0" for false, an unknown verb or a failure.
    /// A client may send several requests on one connection; it closes the connection when done.
    /// One connection is served at a time, on the server's own background thread.
    /// </summary>
    internal class LinePipeServer
    {
        private readonly string pipeName;
        private readonly Func<string, List<string>, bool> answer;
        private readonly object sync = new object();
        private Thread thread;
        private CancellationTokenSource stop;

        public LinePipeServer(string pipeName, Func<string, List<string>, bool> answer)
        {
            this.pipeName = pipeName;
            this.answer = answer;
        }

        public void Start()
        {
            lock (sync)
            {
                if (thread != null)
                {
                    return;
                }
                stop = new CancellationTokenSource();
                CancellationToken token = stop.Token;
                thread = new Thread(() => Loop(token));
                thread.IsBackground = true;
                thread.Name = pipeName;
                thread.Start();
            }
        }

        /// <summary>
        /// Stops waiting for clients; a request being answered is finished first.
        /// </summary>
        public void CooperativeStop()
        {
            Thread t;
            lock (sync)
            {
                if (thread == null)
                {
                    return;
                }
                stop.Cancel();
                t = thread;
                thread = null;
            }
            t.Join(5000);
        }

        private void Loop(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        try
                        {
                            pipe.WaitForConnectionAsync(token).Wait();
                        }
                        catch (AggregateException) when (token.IsCancellationRequested)
                        {
                            return;
                        }
                        Serve(pipe, token);
                    }
                }
                catch (Exception ex)
                {
                    // e.g. another copy of the program holds the name: try again a little later
                    LLog.ErrorException(ex.Message, ex);
                    if (token.WaitHandle.WaitOne(1000))
                    {
                        return;
                    }
                }
            }
        }

        private void Serve(Stream pipe, CancellationToken token)
        {
            StreamReader reader = new StreamReader(pipe, new UTF8Encoding(false));
            StreamWriter writer = new StreamWriter(pipe, new UTF8Encoding(false));
            writer.NewLine = "\n";
            try
            {
                string verb;
                while (!token.IsCancellationRequested && (verb = reader.ReadLine()) != null)
                {
                    if (verb.Length == 0)
                    {
                        continue;
                    }
                    List<string> args = new List<string>();
                    string line;
                    while ((line = reader.ReadLine()) != null && line.Length > 0)
                    {
                        args.Add(line);
                    }
                    bool result = false;
                    try
                    {
                        result = answer(verb, args);
                    }
                    catch (Exception ex)
                    {
                        LLog.ErrorException(pipeName + " " + verb + ": " + ex.Message, ex);
                    }
                    writer.WriteLine(result ? "1" : "0");
                    writer.Flush();
                }
            }
            catch (IOException)
            {
                // the client went away
            }
        }
    }
}
