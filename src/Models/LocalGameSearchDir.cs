/*
 * A directory path in which local games are searched for, exposed as a bindable Path property that
 * raises a change notification on every set.
 */
using Caliburn.Micro;
using seldanix.Framework;
using System;
using System.Windows;

namespace seldanix.Models
{
    [Serializable()]
    public class LocalGameSearchDir : PropertyChangedBase
    {
        private String m_path;
        public String Path
        {
            set
            {
                m_path = value;
                NotifyOfPropertyChange(() => Path);

            }
            get
            {
                return m_path;
            }
        }

        public LocalGameSearchDir()
        {

        }

        /// <summary>
        /// This copy constructor goes through the Path setter, so the copy raises its own change
        /// notification.
        /// </summary>
        public LocalGameSearchDir(LocalGameSearchDir lgsp)
        {
            this.Path = lgsp.Path;
        }

        public LocalGameSearchDir(String path)
        {
            this.Path = path;
        }


    }
}
