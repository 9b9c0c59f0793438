/*
 * Models one downloadable add-on of a base game and raises change notifications so bound views
 * refresh when its icon, purchase flag, serial visibility or status change. The JSON constructor
 * reads ids, names, release date and link. It then resolves the icon from a cached file or a
 * network job queued on App.httpSheduler whose callback sets the icon later. startDlc first
 * rejects pre-sale and code-only items, then acts on dlcStatus: it opens the store page, starts a
 * download, runs setup or shows a message. Lookups of the base game and of the matching Game entry
 * go through the Client singleton.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jayrock.Json;
using seldanix.Events;
using seldanix.Service;
using Caliburn.Micro;
using System.Threading.Tasks;
using Microsoft.Windows.Controls;
using System.Windows;
using seldanix.Views;

namespace seldanix
{
    public class DLC : INotifyPropertyChanged
    {
        /// <summary>
        /// Button captions for each stage of an item, from viewing the serial through purchase and
        /// download.
        /// </summary>
        public const string DLC_BUTTON_STATE_VIEWSERIAL = "查看序列号";
        public const string DLC_BUTTON_STATE_PURCHASE = "购 买";
        public const string DLC_BUTTON_STATE_DOWNLOAD = "下 载";
        public const string DLC_BUTTON_STATE_DOWNLOADING = "下载中";
        public const string DLC_BUTTON_STATE_DOWNLOADED = "已下载";

        DLCStatus m_dlcStatus;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when something has subscribed. The setters below call it
        /// only on a real change, so assigning the same value again raises nothing.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        public string baseGameID { get; set; }
        public string gameID { get; set; }
        public string releaseTime { get; set; }
        public string description { get; set; }
        Uri m_imageUri;
        // 图标常在下载回调里才赋值，所以要通知界面
        public Uri imageUri {
            get {
                return m_imageUri;
            }
            set {
                if (value != m_imageUri)
                {
                    m_imageUri = value;
                    NotifyPropertyChanged("imageUri");
                }
            }
        }
        public string price { get; set; }
        public string link { get; set; }
        public string name { get; set; }
        public string title { get; set; }

        DlcLancher lancher = null;
        public DlcLancher getLancher() {
            if (null == lancher) {
                return new DlcLancher(this);
            }
            return lancher;
        }


        bool isSerialVisble = false;
        public bool IsSerialVisble {
            set {
                if (value != isSerialVisble)
                {
                    isSerialVisble = value;
                    NotifyPropertyChanged("IsSerialVisble");
                }
            }
            get {
                return isSerialVisble;
            }
        }
        /// <summary>
        /// Plain auto-property: replacing the list raises no change notification.
        /// </summary>
        public List<int> validPatchVers {
            get;
            set;
        }
        
        bool m_purchased;
        /// <summary>
        /// Backing field assignments, as in the constructor, skip this setter and its notification.
        /// </summary>
        public bool purchased {
            get {
                return m_purchased;
            }
            set
            {
                if (value != m_purchased)
                {
                    m_purchased = value;
                    NotifyPropertyChanged("purchased");
                }
            }
        }
        /// <summary>
        /// startDlc switches on this value to decide what the action button does.
        /// </summary>
        public DLCStatus dlcStatus {
            set {
                if (value != m_dlcStatus)
                {
                    m_dlcStatus = value;
                    NotifyPropertyChanged("dlcStatus");
                }
            }
            get {
                return m_dlcStatus;
            }
        }
        public DLC() {
        }

        /// <summary>
        /// Cached after the first successful lookup by baseGameID. A null result is not cached, so
        /// the next call looks it up again.
        /// </summary>
        Game baseGame = null;
        public Game getBaseGame() {
            if (null == baseGame) {
                baseGame = Client.getInstance().findGame(baseGameID);
            }
            return baseGame;
        }

        public GameInfo gameInfo;
        /// <summary>
        /// Only releaseDate, link and iconImage are checked for null. gameId, gameName and
        /// gameEngName are read directly, so the JSON object is expected to carry them.
        /// </summary>
        public DLC(JsonObject jobject, string baseId)
        {
            baseGameID = baseId;
            this.gameID = jobject["gameId"].ToString();
            this.title = jobject["gameName"].ToString();
            // TimeHelper formats the raw date. A missing date becomes an empty string rather than
            // null.
            if (jobject["releaseDate"] != null)
            {
                this.releaseTime = TimeHelper.toTime(jobject["releaseDate"].ToString());
            }
            else
            {
                this.releaseTime = "";
            }

            // When the key is absent, link stays null, and viewDlc then publishes that null as its
            // navigation target.
            if (jobject["link"] != null)
            {
                link = jobject["link"].ToString();
            }
           
            this.name = jobject["gameEngName"].ToString();

            // Set through the field so no purchased notification fires during construction.
            m_purchased = false;
            dlcStatus = DLCStatus.NONE;
            // An icon is resolved only when iconImage is present and non-empty. Otherwise the
            // default image is used at once.
            if ((jobject["iconImage"] != null) && (jobject["iconImage"].ToString() != "")) {
                string imageAddress = jobject["iconImage"].ToString();
                // The cache name pairs the base game with the add-on: base "12" and DLC "34" give
                // "DLC_12_34.bmp". The same add-on under another base game gets a separate file.
                string imageName = "DLC_" + baseGameID + "_" + gameID + ".bmp";
                if (ImageHelper.findImage(imageName))
                { 
                    imageUri = ImageHelper.creatImageSourceUri(imageName, true);
                }
                else
                {
                    // Until this job completes, imageUri stays unset. A false result from
                    // downloadImage falls back to the client's default image instead of leaving it
                    // empty.
                    App.httpSheduler.EnqueueNetworkJob<bool>(() =>
                        {
                            return HttpClient.getInstance().downloadImage(imageAddress, imageName);
                        },
                        (Task<bool> operation) =>
                        {
                            if (operation.Result == true)
                            {
                                imageUri = ImageHelper.creatImageSourceUri(imageName, true);
                            }
                            else
                            {
                                imageUri = Client.getInstance().DefaultImage;
                            }
                        });
                   
                }
            }
            else {
                imageUri = Client.getInstance().DefaultImage;
            }
               
        }

        public Game getGame()
        {
            // Returns null when Client's m_DLCList has no entry whose m_gameID equals this gameID.
            // viewSerial and startDlc both pass that result on.
            return Client.getInstance().m_DLCList.FirstOrDefault(x => x.m_gameID == gameID.ToString()); 
        }

        /// <summary>
        /// Copies display fields only; ids, purchase state, status and patch versions keep their
        /// current values. The bound views are told afterwards.
        /// </summary>
        public void update(DLC dlc) {
            releaseTime = dlc.releaseTime;
            description = dlc.description;
            price = dlc.price;
            link = dlc.link;
            name = dlc.name;
            // This goes through the imageUri setter, so it can raise its own notification before
            // the blanket one below.
            imageUri = dlc.imageUri;
            title = dlc.title;
            // An empty name tells the bound views that every property may have changed.
            NotifyPropertyChanged(String.Empty);
        }

        /// <summary>
        /// Publishes a store-page navigation for link through the event aggregator from IoC.
        /// Whatever subscribes to NavigateEvent performs the navigation.
        /// </summary>
        public void viewDlc()
        { 
            IEventAggregator evt = IoC.Get<IEventAggregator>();
            evt.Publish(new NavigateEvent(link,PageType.StorePage));
        }

        public void viewSerial() {
            Game.viewSerial(getGame());
        }

        /// <summary>
        /// The install-type checks run before the status switch, so pre-sale and code-only items
        /// stop here whatever their status. When no matching Game exists, both checks are skipped.
        /// </summary>
        public void startDlc()
        {
            Game dlcgame = getGame();
            if ((dlcgame != null) && (dlcgame.m_installType == InstallType.PRESELL))
            {
                Microsoft.Windows.Controls.MessageBox.Show("该DLC目前处于预售期！", "星河游戏", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return;
            }
            if ((dlcgame != null) && (dlcgame.m_installType == InstallType.CODE))
            {
                Microsoft.Windows.Controls.MessageBox.Show("该DLC目前只支持销售序列号！", "星河游戏", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return;
            }
            // Looked up once and shared by the PURCHASED and DOWNLOWDED branches.
            Game baseG = getBaseGame();

            switch (dlcStatus)
            {
                case DLCStatus.NONE: viewDlc();  break;
                case DLCStatus.PURCHASED:
                    // A meta file found for the base game name starts the DLC download directly.
                    // Otherwise the base game must be installed, and only its meta file is
                    // fetched.
                    if (DownloadFileServer.searchMetaFile(baseG.m_name, 0))
                    {
                        DownloadServer.getInstance().downloadDLC(this, baseG);
                    }
                    else
                    {
                        Lancher glancher = baseG.getLancher();
                        if (glancher.installed())
                        {
                            App.httpSheduler.EnqueueNetworkJob(
                                () =>
                                {
                                    // Reads the base game's first valid patch version, so
                                    // validPatchVers must hold at least one entry.
                                    HttpClient.getInstance().downloadMetafile(baseG.m_gameID, baseG.m_name, baseG.validPatchVers[0], true);
                                },
                                (Task operation) =>
                                {
                                    // The completion callback does nothing. The DLC download
                                    // itself starts only when startDlc runs again after the meta
                                    // file exists.
                                    return;
                                });
                        }
                        else
                        { 
                            Microsoft.Windows.Controls.MessageBox.Show("请先下载游戏！", "星河游戏", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                        }
                    }
                    break;
                case DLCStatus.DOWNLOWDING: Microsoft.Windows.Controls.MessageBox.Show("该dlc正下载中！", "星河游戏", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation); break;
                case DLCStatus.DOWNLOWDED:
                    // Setup runs only when the base game's launcher reports it installed.
                    // Otherwise the user is asked to install the game first.
                    if (baseG.getLancher().installed()) {
                        DlcLancher gl = getLancher();
                        gl.startSetup();
                    } else {
                        Microsoft.Windows.Controls.MessageBox.Show("请先安装游戏", "星河游戏", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    }
                    break;
                // DOWNLOWDING and INSTALLED only show a message, and any status value not listed
                // here does nothing.
                case DLCStatus.INSTALLED: Microsoft.Windows.Controls.MessageBox.Show("该dlc已经安装！", "星河游戏", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation); break;
            } 
        }
    }
}
