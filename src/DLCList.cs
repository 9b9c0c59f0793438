using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Caliburn.Micro;
using seldanix.Configuration;

namespace seldanix
{
    /// <summary>
    /// The DLCs of one base game.
    /// </summary>
    public class DLCList : BindableCollection<DLC>
    {
        /// <summary>
        /// Fetches the base game's DLCs, merges them by gameID and sets each one's status from the
        /// user's owned DLCs and the files on disk.
        /// </summary>
        public void update(string baseGameId)
        {
            App.httpSheduler.EnqueueNetworkJob(() =>
            {
                return HttpClient.getInstance().getDLCList(baseGameId);
            }, operation =>
            {
                if (operation.Exception != null)
                {
                    ErrorLog.WriteErrorLog(operation.Exception);
                    return;
                }
                // Entries are matched on gameID, so the list never holds two DLCs with one gameID;
                // existing objects are updated in place, which keeps bound views on them.
                foreach (DLC fresh in operation.Result)
                {
                    DLC dlc = this.FirstOrDefault(x => x.gameID == fresh.gameID);
                    if (dlc == null)
                    {
                        dlc = fresh;
                        this.Add(dlc);
                    }
                    else
                    {
                        dlc.update(fresh);
                    }
                    // A running download keeps its status; only DLCs not downloading are
                    // recomputed from disk.
                    if (dlc.dlcStatus != DLCStatus.DOWNLOWDING)
                    {
                        dlc.dlcStatus = statusOnDisk(dlc);
                    }
                    // purchased is false only when statusOnDisk gave NONE, that is when the DLC
                    // has no Game.
                    dlc.purchased = dlc.dlcStatus != DLCStatus.NONE;
                }
            });
        }

        private static DLCStatus statusOnDisk(DLC dlc)
        {
            Game game = dlc.getGame();
            if (game == null)
            {
                return DLCStatus.NONE;
            }
            try
            {
                Lancher lancher = game.getLancher();
                if (lancher.installed())
                {
                    return DLCStatus.INSTALLED;
                }
                // The setup file on disk without an install reads as downloaded; neither reads as
                // purchased only.
                return File.Exists(lancher.setupFile) ? DLCStatus.DOWNLOWDED : DLCStatus.PURCHASED;
            }
            catch (Exception e)
            {
                // 没有插件 (如 code、presell)：只知道已购买
                ErrorLog.WriteErrorLog(e);
                return DLCStatus.PURCHASED;
            }
        }
    }
}
