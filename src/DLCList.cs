using System;
using Caliburn.Micro;

namespace seldanix
{
    /// <summary>
    /// The DLCs of one base game.
    /// </summary>
    public class DLCList : BindableCollection<DLC>
    {
        public void update(string baseGameId)
        {
            throw new NotImplementedException("see issue 5");
        }
    }
}
