using System;
using System.IO;

namespace seldanix
{
    /// <summary>
    /// Images are cached by name in UserDir.imageDir.
    /// </summary>
    class ImageHelper
    {
        public static bool findImage(string imageName)
        {
            return File.Exists(Path.Combine(UserDir.imageDir.FullName, imageName));
        }

        public static Uri creatImageSourceUri(string imageName, bool absolute)
        {
            string path = Path.Combine(UserDir.imageDir.FullName, imageName);
            return absolute ? new Uri(path, UriKind.Absolute) : new Uri(imageName, UriKind.Relative);
        }

        /// <summary>
        /// The cached image, downloaded first when missing; the default image when that fails.
        /// </summary>
        public static Uri handleImage(string url, string imageName)
        {
            if (findImage(imageName) || HttpClient.getInstance().downloadImage(url, imageName))
            {
                return creatImageSourceUri(imageName, true);
            }
            return Client.getInstance().DefaultImage;
        }
    }
}
