/*
 * Holds the logged-in user's account fields and the avatar shown in the main window.
 * getAvatarFromWeb queues downloadAvatar on App.httpSheduler. Its callback sets avatarUri to the
 * saved local file, which raises the change notice the bound view reacts to. middleAvatarAdress
 * must be set before the job runs.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Caliburn.Micro;
using seldanix.Configuration;

namespace seldanix
{
    /// <summary>
    /// The logged-in user, filled from the login reply.
    /// </summary>
    public class UserInfoManager : PropertyChangedBase
    {
        public string acountIDForStore { get; set; }
        public string loginName { get; set; }
        public string loginKey { get; set; }
        public string smallAvatarAdress { get; set; }
        public string middleAvatarAdress { get; set; }
        public string bigAvatarAdress { get; set; }

        private Uri m_avatarUri;
        /// <summary>
        /// 主窗口头像 (MainView 的 avatarImage)
        /// </summary>
        public Uri avatarUri
        {
            get { return m_avatarUri; }
            set
            {
                m_avatarUri = value;
                NotifyOfPropertyChange(() => avatarUri);
            }
        }

        public void getAvatarFromWeb()
        {
            // The download runs as a network job. The continuation checks the task for a fault
            // first, logs it and leaves avatarUri unchanged.
            App.httpSheduler.EnqueueNetworkJob<Uri>(downloadAvatar, (Task<Uri> operation) =>
            {
                if (operation.Exception != null)
                {
                    ErrorLog.WriteErrorLog(operation.Exception);
                    return;
                }
                avatarUri = operation.Result;
            });
        }

        /// <summary>
        /// The middle avatar saved into UserDir.imageDir under the server's file name.
        /// </summary>
        internal Uri downloadAvatar()
        {
            // The local name is the last segment of the URL's path. For example, a path ending in
            // /a/b/face.png gives face.png inside imageDir.
            string avatarFile = Path.Combine(UserDir.imageDir.FullName, Path.GetFileName(new Uri(middleAvatarAdress).LocalPath));
            HttpClient.getInstance().downloadFileTo(middleAvatarAdress, avatarFile);
            // A file Uri for the saved copy, so the view loads the image from disk.
            return new Uri(avatarFile);
        }
    }
}
