/*
 * Decides whether a url is absolute by looking only at its prefix.
 */
using System;

namespace seldanix.Service
{
   internal class UrlUtil
    {
        /// <summary>
        /// 判断http请求中的url是否是绝对路径
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool isAbsolute(string url)
        {
            // True for any string starting with http, which already includes https; a null url
            // throws.
            if (url.StartsWith("http") || url.StartsWith("https"))
                return true;
            else
                return false;
        }
    }
}
