/*
 * Lets one copy of the application run per user and forwards the command lines of later launches
 * to it. InitializeAsFirstInstance must run first, because it sets the pipe name that Listen and
 * SignalFirstInstance share. Cleanup releases the mutex, which ends Listen's loop before its next
 * connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace seldanix.Service
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(IList<string> args);
    }

    /// <summary>
    /// The first launch holds a named mutex and listens on a named pipe; a later launch sends its
    /// command line (entry 0 is the exe) over the pipe, one argument a line, and ends.
    /// </summary>
    public static class SingleInstance<TApplication> where TApplication : Application, ISingleInstanceApp
    {
        private static Mutex singleInstanceMutex;
        private static string pipeName;
        private static Thread listener;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // Adding the user name gives each Windows user a separate mutex and pipe, so two users
            // can each run one copy.
            string applicationIdentifier = uniqueName + Environment.UserName;
            pipeName = applicationIdentifier + "_Args";
            bool firstInstance;
            // firstInstance is true only when this call created the mutex; a later launch gets
            // false and sends its arguments.
            singleInstanceMutex = new Mutex(true, applicationIdentifier, out firstInstance);
            if (firstInstance)
            {
                // A background thread doesn't keep the process alive at exit.
                listener = new Thread(Listen) { IsBackground = true };
                listener.Start();
            }
            else
            {
                SignalFirstInstance(Environment.GetCommandLineArgs());
            }
            return firstInstance;
        }

        public static void Cleanup()
        {
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        private static void SignalFirstInstance(IList<string> args)
        {
            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
            {
                // Waits up to 5000 ms for the first instance's pipe and throws when it isn't
                // there.
                client.Connect(5000);
                // Disposing the writer flushes it and closes the pipe, which ends the reader's
                // loop on the other side.
                using (var writer = new StreamWriter(client))
                {
                    foreach (string arg in args)
                    {
                        writer.WriteLine(arg);
                    }
                }
            }
        }

        private static void Listen()
        {
            while (singleInstanceMutex != null)
            {
                var args = new List<string>();
                // A new server stream is made for each launch, because one stream serves a single
                // connection.
                using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In))
                {
                    server.WaitForConnection();
                    using (var reader = new StreamReader(server))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            args.Add(line);
                        }
                    }
                }
                Application app = Application.Current;
                if (app != null)
                {
                    // The arguments are read on this thread but handed to the application on its
                    // UI thread through the Dispatcher.
                    app.Dispatcher.BeginInvoke(new Action(() => ((TApplication)app).SignalExternalCommandLineArgs(args)));
                }
            }
        }
    }
}
