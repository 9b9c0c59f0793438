/*
 * Builds one achievement entry from a JSON object and exposes it through properties that raise
 * PropertyChanged, so bound views refresh when a value changes. The constructor copies the text
 * fields and parses the game id. It then resolves the unlocked and locked icons through initImage,
 * which turns relative paths into server addresses before handing them, with a local image name,
 * to ImageHelper. Each setter stores a value only when it differs from the current one, then
 * reports its own name.
 */
using System;
using System.ComponentModel;
using Jayrock.Json;
using seldanix.Service;
using Caliburn.Micro;
using seldanix.Properties;

namespace seldanix
{
    public class GameAchievement : INotifyPropertyChanged
    {
        public uint game_id;
        private string m_title;
        private string m_desc;
        private string m_name;
        public string icon;
        public string iconLocked;
        private bool m_statue;
        /// <summary>
        /// Public backing field of iconUri; writing it directly skips the change notification, and
        /// the same holds for m_iconLockedUri below.
        /// </summary>
        public Uri m_iconUri;
        public Uri m_iconLockedUri;
        private Uri m_localImageUri;
        private string m_createdTime;
        public string loaclImageName;

        /// <summary>
        /// Starts true, so assigning true before any other change raises no event.
        /// </summary>
        private bool m_tempButtonState = true;
        public GameAchievement(JsonObject jAchv)
        {
            this.name = jAchv["achievement_name"].ToString();
            this.title = jAchv["title"].ToString();
            this.desc = jAchv["description"].ToString();
            this.icon= jAchv["icon"].ToString();
            this.iconLocked = jAchv["icon_locked"].ToString();
            // uint.Parse throws on text that is not a whole number in the uint range, such as a
            // negative id, and that makes the constructor fail.
            this.game_id = uint.Parse(jAchv["game_id"].ToString());

            // Needs game_id and name to be set above; for game_id 12 and name win, this gives
            // 12win0.bmp for the unlocked icon and 12win1.bmp for the locked one.
            string defaultImageName = this.game_id + this.name + "0.bmp";
            string LockImageName = this.game_id + this.name + "1.bmp";

            // Goes through the properties, so PropertyChanged fires here too, though no handler
            // can be attached while the object is still being constructed.
            this.iconUri = initImage(this.icon, defaultImageName);
            this.iconLockedUri = initImage(this.iconLocked, LockImageName);
        }

        /// <summary>
        /// An absolute url is left unchanged and a relative one is prefixed with the configured
        /// railsServerUrl, so /img/a.png becomes that server address followed by /img/a.png; the
        /// returned Uri is whatever handleImage gives for that url and local name.
        /// </summary>
        private Uri initImage(String url, String imageName)
        {
            if (!UrlUtil.isAbsolute(url)) { 
                url = Settings.Default.railsServerUrl + url;
            }
            return ImageHelper.handleImage(url, imageName);
        }

        #region property
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when at least one handler is attached; the setters pass strings
        /// matching their property names, so bindings on those names update.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public string title
        {
            set
            {
                if (value != this.m_title)
                {
                    this.m_title = value;
                    NotifyPropertyChanged("title");
                }
            }
            get
            {
                return this.m_title;
            }
        }
        public string desc
        {
            set
            {
                if (value != this.m_desc )
                {
                    this.m_desc = value;
                    NotifyPropertyChanged("desc");
                }
            }
            get
            {
                return this.m_desc;
            }
        }

        public Uri iconUri
        {
            set
            {
                // Uri overloads != to compare by value, so assigning an equal address raises no
                // event.
                if (value != this.m_iconUri )
                {
                    this.m_iconUri = value;
                    NotifyPropertyChanged("iconUri");
                }
            }
            get
            {
                return this.m_iconUri;
            }
        }
        
        public Uri iconLockedUri
        {
            set
            {
                if (value != this.m_iconLockedUri )
                {
                    this.m_iconLockedUri = value;
                    NotifyPropertyChanged("iconLockedUri");
                }
            }
            get
            {
                return this.m_iconLockedUri;
            }
        }


        public string name{
            set
            {
                if (value != this.m_name )
                {
                    this.m_name = value;
                    NotifyPropertyChanged("name");
                }
            }
            get
            {
                return this.m_name;
            }
        }

        public bool tempButtonState{
            set
            {
                if (value != this.m_tempButtonState )
                {
                    this.m_tempButtonState = value;
                    NotifyPropertyChanged("tempButtonState");
                }
            }
            get
            {
                return this.m_tempButtonState;
            }
        }
        /// <summary>
        /// statue, createdTime and localImageUri are not set by the constructor and stay false or
        /// null until other code assigns them.
        /// </summary>
        public bool statue{
            set
            {
                if (value != this.m_statue )
                {
                    this.m_statue = value;
                    NotifyPropertyChanged("statue");
                }
            }
            get
            {
                return this.m_statue;
            }
        }
        public string createdTime
        {
            set
            {
                if (value != this.m_createdTime )
                {
                    this.m_createdTime = value;
                    NotifyPropertyChanged("createdTime");
                }
            }
            get
            {
                return this.m_createdTime;
            }
        }
        public Uri localImageUri
        {
            set
            {
                if (value != this.m_localImageUri)
                {
                    this.m_localImageUri = value;
                    NotifyPropertyChanged("localImageUri");
                }
            }
            get
            {
                return this.m_localImageUri;
            }
        }


        #endregion

    }

}
