using System;
using System.Linq;
using Caliburn.Micro;
using seldanix.Configuration;

namespace seldanix
{
    /// <summary>
    /// The user's serials of one game.
    /// </summary>
    public class SerialList : BindableCollection<Serial>
    {
        /// <summary>
        /// Adds the serials that the list doesn't hold yet, so a second call adds no duplicates.
        /// </summary>
        public void update(string gameId)
        {
            App.httpSheduler.EnqueueNetworkJob(() =>
            {
                return HttpClient.getInstance().getSerialList(gameId);
            }, operation =>
            {
                if (operation.Exception != null)
                {
                    ErrorLog.WriteErrorLog(operation.Exception);
                    return;
                }
                foreach (Serial serial in operation.Result.Where(x => !this.Any(y => y.value == x.value)))
                {
                    this.Add(serial);
                }
            });
        }
    }
}
