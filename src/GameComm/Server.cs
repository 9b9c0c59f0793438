using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using seldanix.Pipe;

namespace seldanix.GameComm
{
    /// <summary>
    /// Singleton created on the first GetInstance call without any locking, so first use should
    /// come from a single thread. Start runs the named pipe PipeName on a background thread: a
    /// game writes one request a line ("type:function;data:CurrentUser.Email") and reads the
    /// answer line; Stop ends it.
    /// </summary>
    public class Server
    {
        #region singleton implementation


        private static Server s_Server;

        private Server()
        {
            
        }

        public static Server GetInstance()
        {
            if (s_Server == null)
            {
                s_Server = new Server();
            }
            return s_Server;
        }

        #endregion

        public const string PipeName = "Velbevia_GameComm";

        private Thread m_thread;
        private NamedPipeServerStream m_pipe;
        private volatile bool m_running;

        public bool Start()
        {
            if (!m_running)
            {
                m_running = true;
                m_thread = new Thread(serve) { IsBackground = true };
                m_thread.Start();
            }
            return true;
        }

        public void Stop()
        {
            m_running = false;
            if (m_pipe != null)
            {
                m_pipe.Dispose();
            }
        }

        private void serve()
        {
            while (m_running)
            {
                try
                {
                    using (m_pipe = new NamedPipeServerStream(PipeName, PipeDirection.InOut))
                    {
                        m_pipe.WaitForConnection();
                        StreamReader reader = new StreamReader(m_pipe);
                        StreamWriter writer = new StreamWriter(m_pipe) { AutoFlush = true };
                        string request;
                        while ((request = reader.ReadLine()) != null)
                        {
                            writer.WriteLine(PipeManager.GetInstance().handle(request));
                        }
                    }
                }
                catch (IOException)
                {
                    // The game went away mid-request; wait for the next one.
                }
                catch (ObjectDisposedException)
                {
                    // Stop closed the pipe.
                }
            }
        }

      

    }
}
