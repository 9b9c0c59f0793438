using System;

namespace seldanix
{
    /// <summary>
    /// The logged-in user, filled from the login reply.
    /// </summary>
    public class UserInfoManager
    {
        public string acountIDForStore { get; set; }
        public string loginName { get; set; }
        public string loginKey { get; set; }
        public string smallAvatarAdress { get; set; }
        public string middleAvatarAdress { get; set; }
        public string bigAvatarAdress { get; set; }

        public void getAvatarFromWeb()
        {
            throw new NotImplementedException("see issue 3");
        }
    }
}
