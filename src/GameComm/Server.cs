using System.IO.Pipes;
using System.Security.Principal;

namespace seldanix.GameComm
{
    /// <summary>
    /// Singleton created on the first GetInstance call without any locking, so first use should
    /// come from a single thread. Start always returns true and Stop does nothing.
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

        public bool Start()
        {
           
            return true;
        }

        public void Stop()
        {
            
        }

      

    }
}
