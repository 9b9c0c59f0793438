using System;
using System.Collections.Generic;

namespace seldanix.Pipe
{
    /// <summary>
    /// The logged-in user as a running game asks for it over the pipe.
    /// </summary>
    class PipeUser
    {
        public string Email = "";
        public string NickName = "";
        public uint Id;
        public string Gender = "";
    }

    /// <summary>
    /// Hands each pipe request "type:&lt;function|callback&gt;;data:&lt;…&gt;" to the handler of its type,
    /// and keeps the user and the server-connection callbacks that games ask for.
    /// </summary>
    class PipeManager
    {
        private static PipeManager s_instance;

        public PipeUser CurrentUser { get; set; }

        private CallbacksHandler callbacks = new CallbacksHandler();
        private Dictionary<string, GameCommHandler> handlers;

        private PipeManager()
        {
            CurrentUser = new PipeUser();
            handlers = new Dictionary<string, GameCommHandler>
            {
                { "function", new FunctionsHandler() },
                { "callback", callbacks }
            };
        }

        public static PipeManager GetInstance()
        {
            if (s_instance == null)
            {
                s_instance = new PipeManager();
            }
            return s_instance;
        }

        /// <summary>
        /// The handler's answer; "" for a request of no known type.
        /// </summary>
        public string handle(string request)
        {
            const string TYPE = "type:", DATA = ";data:";
            int data = request.IndexOf(DATA);
            GameCommHandler handler;
            if (!request.StartsWith(TYPE) || data < 0 || !handlers.TryGetValue(request.Substring(TYPE.Length, data - TYPE.Length), out handler))
            {
                return "";
            }
            return handler.handle(request.Substring(data + DATA.Length));
        }

        public void serverConnected()
        {
            callbacks.m_ServerConnected.triggered = true;
            callbacks.m_ServerDisconnected.triggered = false;
            callbacks.m_ServerConnectFailure.triggered = false;
        }

        public void serverDisconnected(int reason)
        {
            callbacks.m_ServerConnected.triggered = false;
            callbacks.m_ServerDisconnected.triggered = true;
            callbacks.m_ServerDisconnected.result = reason;
        }

        public void serverConnectFailure(int error)
        {
            callbacks.m_ServerConnectFailure.triggered = true;
            callbacks.m_ServerConnectFailure.result = error;
        }
    }
}
