using System;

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

    class PipeManager
    {
        private static PipeManager s_instance;

        public PipeUser CurrentUser { get; set; }

        private PipeManager()
        {
            CurrentUser = new PipeUser();
        }

        public static PipeManager GetInstance()
        {
            if (s_instance == null)
            {
                s_instance = new PipeManager();
            }
            return s_instance;
        }
    }
}
