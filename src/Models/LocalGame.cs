/*
 * Holds one local game's id, name, path and checked flag. Every setter raises a property-change
 * notification, even for an unchanged value, so bound views refresh.
 */
using Caliburn.Micro;
using System;

namespace seldanix.Models
{
    /// <summary>
    /// A game found on disk or added by hand; Id is the catalogue's _id (empty when added by hand).
    /// </summary>
    [Serializable()]
    public class LocalGame : PropertyChangedBase
    {
        private String m_id;
        private String m_name;
        private String m_path;
        private bool m_checked;

        public String Id
        {
            get { return m_id; }
            set { m_id = value; NotifyOfPropertyChange(() => Id); }
        }

        public String Name
        {
            get { return m_name; }
            set { m_name = value; NotifyOfPropertyChange(() => Name); }
        }

        public String Path
        {
            get { return m_path; }
            set { m_path = value; NotifyOfPropertyChange(() => Path); }
        }

        public bool Checked
        {
            get { return m_checked; }
            set { m_checked = value; NotifyOfPropertyChange(() => Checked); }
        }

        /// <summary>
        /// Only the id gets a value here; name and path stay null until set.
        /// </summary>
        public LocalGame()
        {
            m_id = "";
        }

        /// <summary>
        /// Sets the fields directly, so no change notifications are raised during construction.
        /// </summary>
        public LocalGame(String id, String name, String path)
        {
            m_id = id;
            m_name = name;
            m_path = path;
        }
    }
}
