namespace seldanix
{
    /// <summary>
    /// The saved login; UserPassword is stored DES-encrypted, or "" when not remembered.
    /// </summary>
    public class User
    {
        public string UserName { get; set; }
        public string UserPassword { get; set; }

        public User()
        {
            UserName = "";
            UserPassword = "";
        }
    }
}
