using System;

namespace seldanix
{
    /// <summary>
    /// Runs a downloaded DLC's installer.
    /// </summary>
    public class DlcLancher
    {
        public DLC dlc;

        public DlcLancher(DLC _dlc)
        {
            dlc = _dlc;
        }

        public void startSetup()
        {
            throw new NotImplementedException("see issue 5");
        }
    }
}
