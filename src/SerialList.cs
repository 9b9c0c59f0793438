using System;
using Caliburn.Micro;

namespace seldanix
{
    /// <summary>
    /// The user's serials of one game.
    /// </summary>
    public class SerialList : BindableCollection<Serial>
    {
        public void update(string gameId)
        {
            throw new NotImplementedException("see issue 5");
        }
    }
}
