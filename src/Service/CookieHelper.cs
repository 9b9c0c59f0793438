using System.Runtime.InteropServices;

namespace seldanix.Service
{
    /// <summary>
    /// Puts the login's session cookies into the embedded browser (WinINet).
    /// </summary>
    class CookieHelper
    {
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool InternetSetCookie(string lpszUrlName, string lbszCookieName, string lpszCookieData);
    }
}
