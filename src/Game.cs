/*
 * Models one game in the user's library for the WPF views. The constructor turns a server JSON
 * record into fields. It also fetches the per-game INI and GameShell DLL when their server
 * versions differ from those recorded in GameInfoFile, picks button labels by install type, and
 * loads a product image from cache or the network. Setters raise PropertyChanged so bound controls
 * refresh, including when background jobs finish later. initAfterSeleted runs once per instance to
 * read the INI's UI flags and save location and to refresh achievements, DLC, news, serials and
 * play time. The static methods are command entry points that take a Game and forward to
 * GameManager, DownloadServer or the event aggregator, several after first queuing a download
 * suspend.
 */
using seldanix.Ini;
using Jayrock.Json;
using seldanix.Configuration;
using seldanix.Events;
using seldanix.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;

namespace seldanix
{
    public class Game : PropertyChangedBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Raw JSON record passed to the constructor; the fields below are read from it there.
        /// </summary>
        private JsonObject jobject;
        /// <summary>
        /// Set by initAfterSeleted before it does any work, so the INI load and list refreshes run
        /// at most once per instance, even if they throw.
        /// </summary>
        public bool initFlag = false;
        private String m_downSpeed = String.Empty;

        //目录下对应的INI对应内容
        private const String UI_ACHIEVE = "achieve";
        /// <summary>
        /// uIConfig reads the UI_* keys from the [UI] section of the game's INI, and SAVLOC_PATH
        /// and CASE from the [SavLoc] section.
        /// </summary>
        private const String UI_SYNSAVEFILE = "synSaveFile";
        private const String UI_UPLOADFILE = "uploadFile";
        private const String UI_UNINSTALL = "uninstall";
        private const String UI_REVOKE = "revoke";
        private const String SAVLOC_PATH = "path";
        private const String CASE = "case";
        private const String SAVENAME = "saveName";

        /// <summary>
        /// The constructor picks these labels: GREEN games get the game-wording set and SIMPLE
        /// games get the installer-file set.
        /// </summary>
        private const String UI_INSTALL_DOWNLOAD_BUTYON_CONTENT = "下载安装文件";
        private const String UI_GREEN_DOWNLOAD_BUTYON_CONTENT = "下载游戏";
        private const String UI_INSTALL_DELETE_BUTYON_CONTENT = "删除安装文件";
        private const String UI_GREEN_DELETE_BUTYON_CONTENT = "删除游戏";
        private const String UI_GREEN_CHECK_BUTYON_CONTENT = "检验游戏完整性";
        private const String UI_INSTALL_CHECK_BUTYON_CONTENT = "检验安装文件完整性";
        /// <summary>
        /// downLoad页面属性绑定
        /// </summary>
        //保存游戏下载路径
        public String m_savePath
        {
            get;
            set;
        }
        //游戏ID
        public String m_gameID
        {
            get;
            set;
        }
        //游戏社区ID
        public String m_CommunityGameID
        {
            get;
            set;
        }
        //游戏名
        public String m_name
        {
            get;
            set;
        }
        //中文名
        public String m_chineseName
        {
            get;
            set;
        }

        //游戏分级
        public String m_gameRating
        {
            get;
            set;
        }
        //论坛url
        public String forumUri
        {
            get;
            set;
        }
        //图片URL
        public Uri m_imageUri
        {
            get;
            set;
        }
        //补丁版本
        public Int32 m_patchVer
        {
            get;
            set;
        }

        /// <summary>
        /// Filled by initPatchVerList from each entry's patch_ver; it stays null until that method
        /// receives a non-null array.
        /// </summary>
        public List<int> validPatchVers
        {
            get;
            set;
        }
        //文件大小
        public String m_gameFileSize
        {
            get;
            set;
        }
        //已经下载大小
        public String m_downloadedSize
        {
            get;
            set;
        }
        //上传速度
        public String m_upSpeed
        {
            get;
            set;
        }
        //剩余时间
        public String m_remainTime
        {
            get;
            set;
        }
        //父游戏id
        public String m_gameParent
        {
            get;
            set;
        }

        private String downloadName;
        /// <summary>
        /// Bound download caption; like most bindable properties here, the setter raises a change
        /// only when the value actually differs.
        /// </summary>
        public String DownloadName
        {
            get
            {
                return downloadName;
            }
            set
            {
                if (value != downloadName)
                {
                    downloadName = value;
                    NotifyPropertyChanged("DownloadName");
                }
            }
        }

        /// <summary>
        /// Delete button label; the constructor sets it through the backing field, so no change
        /// event fires there.
        /// </summary>
        public String deleteButtonContent
        {
            get
            {
                return m_deleteButtonContent;
            }
            set
            {
                if (value != m_deleteButtonContent)
                {
                    m_deleteButtonContent = value;
                    NotifyPropertyChanged("deleteButtonContent");
                }
            }
        }

        public String downloadButtonContent
        {
            get
            {
                return m_downloadButtonContent;
            }
            set
            {
                if (value != m_downloadButtonContent)
                {
                    m_downloadButtonContent = value;
                    NotifyPropertyChanged("downloadButtonContent");
                }
            }
        }

        public String cheackButtonContent
        {
            get
            {
                return m_cheackButtonContent;
            }
            set
            {
                if (value != m_cheackButtonContent)
                {
                    m_cheackButtonContent = value;
                    NotifyPropertyChanged("cheackButtonContent");
                }
            }
        }

        /// <summary>
        /// Server INI version from the JSON iniVer. The constructor compares it with the version
        /// stored in gameInfo, and downloadIni writes it there.
        /// </summary>
        public int iniVer;

        /// <summary>
        /// Same pattern as iniVer, for the GameShell DLL handled by downloadGameshell.
        /// </summary>
        public int gameShellVer;

        /// <summary>
        /// Opens the INI named after m_gameID in gameShellDir and overwrites each UI flag only when
        /// its key has a non-empty value, so absent keys keep the current value (false by default).
        /// Convert.ToBoolean accepts true or false in any letter case. Any other text throws; the
        /// catch logs it, and the keys after it are not read.
        /// </summary>
        public void uIConfig()
        {
            try
            {
                inifile = new IniFile(UserDir.gameShellDir + "\\" + m_gameID + ".ini");
                //判断初始化是否有记录
                if (inifile.IniReadValue("UI", UI_ACHIEVE) != "")
                {
                    achieveEnable = Convert.ToBoolean(inifile.IniReadValue("UI", UI_ACHIEVE));
                }
                if (inifile.IniReadValue("UI", UI_SYNSAVEFILE) != "")
                {
                    synSaveFileEnable = Convert.ToBoolean(inifile.IniReadValue("UI", UI_SYNSAVEFILE));
                }
                if (inifile.IniReadValue("UI", UI_UPLOADFILE) != "")
                {
                    uploadFileEnable = Convert.ToBoolean(inifile.IniReadValue("UI", UI_UPLOADFILE));
                }
                if (inifile.IniReadValue("UI", UI_UNINSTALL) != "")
                {
                    uninstallEnable = Convert.ToBoolean(inifile.IniReadValue("UI", UI_UNINSTALL));
                }
                if (inifile.IniReadValue("UI", UI_REVOKE) != "")
                {
                    revokeEnable = Convert.ToBoolean(inifile.IniReadValue("UI", UI_REVOKE));
                }

                //判断同步路径是否为空
                if (uploadFileEnable && synSaveFileEnable)
                {
                    saveRelativePath = inifile.IniReadValue("SavLoc", SAVLOC_PATH);
                    tag = inifile.IniReadValue("SavLoc", CASE);

                    // Example: case "Local" with path "save" for a game named Foo gives
                    // downloadGameDir\Foo\save. "Documents" roots the relative path at the user's
                    // Personal folder. Any other case, including an empty one, sets m_savePath to
                    // null.
                    switch (tag)
                    {
                        case "Documents":
                            personalPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            m_savePath = personalPath + "\\" + saveRelativePath;
                            break;

                        case "Local":
                            // Uses gameName, the English name from gameEngName, which is the same
                            // folder openLocalFolder opens.
                            personalPath = UserDir.downloadGameDir + "\\" + gameName;
                            m_savePath = personalPath + "\\" + saveRelativePath;
                            break;
                        default:
                            m_savePath = null;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLog.WriteErrorLog(e);
            }
        }

        //保存路径和游戏案保存的时候是哪种类型
        public string saveRelativePath;
        /// <summary>
        /// personalPath keeps the folder the relative path was joined to and tag keeps the raw case
        /// value; both stay set after uIConfig returns.
        /// </summary>
        public string personalPath;
        public string tag;

        /// <summary>
        /// Fetches the server INI to the same path uIConfig reads, then records iniVer in gameInfo
        /// and persists it, so the next construction finds matching versions and skips the fetch.
        /// The version is saved only after the fetch call returns.
        /// </summary>
        public void downloadIni()
        {
            string filePath = UserDir.gameShellDir + "\\" + m_gameID + ".ini";
            HttpClient.getInstance().getGameIni(m_gameID, filePath);
            gameInfo.iniFileVersion = iniVer.ToString();
            GameInfoFile.saveFile(gameInfo);
        }

        /// <summary>
        /// Same sequence as downloadIni for the per-game GameShell_&lt;id&gt;.dll, recording
        /// gameShellVer instead.
        /// </summary>
        public void downloadGameshell()
        {
            string filePath = UserDir.gameShellDir + "\\GameShell_" + this.m_gameID + ".dll";
            HttpClient.getInstance().getGameShell(m_gameID, filePath);
            gameInfo.gameShellVersion = gameShellVer.ToString();
            GameInfoFile.saveFile(gameInfo);
        }

        //文件id
        public String metaFileName;

        /// <summary>
        /// Replaces validPatchVers with a new list built from the array; each element must be an
        /// object whose patch_ver converts to an int. Example: entries with patch_ver "2" and 5
        /// give [2, 5]. A null array leaves the current list untouched.
        /// </summary>
        public void initPatchVerList(JsonArray versArray)
        {
            if (versArray != null)
            {
                validPatchVers = new List<int>();
                for (int i = 0; i < versArray.Count(); i++)
                {
                    validPatchVers.Add(Convert.ToInt32(((JsonObject)versArray[i])["patch_ver"].ToString()));
                }
            }
        }

        /// <summary>
        /// Deferred setup run when a game is selected. initFlag is set first, so a second call, or
        /// a retry after an exception, does nothing. CODE and PRESELL games skip the INI, and with
        /// it achievements, because achieveEnable comes from the INI; DLC, news, serials and play
        /// time are requested for every type. Exceptions are passed to ErrorSevice.
        /// </summary>
        public void initAfterSeleted()
        {
            try
            {
                if (!initFlag)
                {
                    initFlag = true;
                    if (m_installType != InstallType.CODE && m_installType != InstallType.PRESELL)
                    {
                        uIConfig();
                        if (achieveEnable)
                        {
                            GameAchvs.update(m_gameID);
                        }
                    }
                    dLCList.update(m_gameID);
                    newsList.update(m_gameID);
                    serialList.update(m_gameID);
                   
                    // Only queues the play-time request; the time labels change later, when the
                    // job completes.
                    gameTimeIni();
                }
            }
            catch (Exception e)
            {
                ErrorSevice.HandleException(e);
            }
        }

        //游戏安装类型：有安装文件还是绿色的文件
        public InstallType m_installType;

        //说明书地址
        public Uri m_mannualUri;

        /// <summary>
        /// MyLibary界面属性绑定
        /// </summary>

        //游戏的Thumbnail大图链接
        private Uri m_gameThumbnailUri;
        //游戏的Icon小图链接
        private Uri m_gameIconUri;

        /// <summary>
        /// Backing field for productImageUri, which is set from a cached file, a downloaded file or
        /// the client's default image.
        /// </summary>
        private Uri m_productImageUri;

        //Tumbnail的名字
        private String m_gameThumbnail;
        //Icon的名字
        private String m_gameIcon;
        //产品大图的名字
        private String m_productImage;

        public Uri gameThumbnailUri
        {
            get
            {
                return m_gameThumbnailUri;
            }
            set
            {
                if (value != m_gameThumbnailUri)
                {
                    m_gameThumbnailUri = value;
                    NotifyPropertyChanged("gameThumbnailUri");
                }
            }
        }

        public Uri gameIconUri
        {
            get
            {
                return m_gameIconUri;
            }
            set
            {
                if (value != m_gameIconUri)
                {
                    m_gameIconUri = value;
                    NotifyPropertyChanged("gameIconUri");
                }
            }
        }

        public Uri productImageUri
        {
            get
            {
                return m_productImageUri;
            }
            set
            {
                if (value != m_productImageUri)
                {
                    m_productImageUri = value;
                    NotifyPropertyChanged("productImageUri");
                }
            }
        }

        private int m_completePercentageInt = 0;
        /// <summary>
        /// Raised by NotifyPropertyChanged for every bindable setter in this class.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private bool m_isDownloading = false;
        //start按钮显示内容开始或停止
        private String m_gameButtonContent = "开始";
        /// <summary>
        /// Backing fields for the three operation button labels, which the constructor sets from
        /// the install type.
        /// </summary>
        public String m_downloadButtonContent;
        public String m_deleteButtonContent;
        public String m_cheackButtonContent;

        /// <summary>
        /// Start is offered and stop withheld until some caller changes these flags.
        /// </summary>
        private bool m_canStart = true;
        private bool m_canStop = false;

        /// <summary>
        /// Play-time labels; gameTimeIni fills each one with a fixed prefix followed by the server
        /// value.
        /// </summary>
        public String m_lastRunTime = "";
        public String m_weekTotalTime = "";
        public String m_totalTime = "";
        /// <summary>
        /// Enabled by default; the constructor turns OperateButtonEnabled off for CODE and PRESELL
        /// games.
        /// </summary>
        public Boolean m_operateButtonEnabled = true;
        public Boolean m_startButtonEnabled = true;

        /// <summary>
        /// Each Game creates its own DispatcherTimer, which ticks on the UI thread once started.
        /// </summary>
        public DispatcherTimer timer = new DispatcherTimer();

        /// <summary>
        /// The constructor sets this to GameStatus.Initial.
        /// </summary>
        public GameStatus status;

        /// <summary>
        /// These lists start empty with the game and are filled by their update calls in
        /// initAfterSeleted or viewSerial.
        /// </summary>
        public GameAchievementList gameAchvs = new GameAchievementList();
        public GameAchievementList activeGameAchvs = new GameAchievementList();
        public NewsList newsList = new NewsList();
        public DLCList dLCList = new DLCList();
        public SerialList serialList = new SerialList();

        /// <summary>
        /// Feature flags start false and change only when uIConfig finds a value for them in the
        /// INI.
        /// </summary>
        private bool m_achieveEnable = false;
        private bool m_synSaveFileEnable = false;
        private bool m_uploadFileEnable = false;
        private bool m_uninstallEnable = false;
        private bool m_revokeEnable = false;

        /// <summary>
        /// When this is true after uIConfig, initAfterSeleted refreshes the achievement list.
        /// </summary>
        public bool achieveEnable
        {
            get
            {
                return m_achieveEnable;
            }
            set
            {
                if (value != m_achieveEnable)
                {
                    m_achieveEnable = value;
                    NotifyPropertyChanged("achieveEnable");
                }
            }
        }
        /// <summary>
        /// Together with uploadFileEnable, this flag gates save-path resolution in uIConfig.
        /// </summary>
        public bool synSaveFileEnable
        {
            get
            {
                return m_synSaveFileEnable;
            }
            set
            {
                if (value != m_synSaveFileEnable)
                {
                    m_synSaveFileEnable = value;
                    NotifyPropertyChanged("synSaveFileEnable");
                }
            }
        }
        public bool uploadFileEnable
        {
            get
            {
                return m_uploadFileEnable;
            }
            set
            {
                if (value != m_uploadFileEnable)
                {
                    m_uploadFileEnable = value;
                    NotifyPropertyChanged("uploadFileEnable");
                }
            }
        }
        public bool uninstallEnable
        {
            get
            {
                return m_uninstallEnable;
            }
            set
            {
                if (value != m_uninstallEnable)
                {
                    m_uninstallEnable = value;
                    NotifyPropertyChanged("uninstallEnable");
                }
            }
        }
        public bool revokeEnable
        {
            get
            {
                return m_revokeEnable;
            }
            set
            {
                if (value != m_revokeEnable)
                {
                    m_revokeEnable = value;
                    NotifyPropertyChanged("revokeEnable");
                }
            }
        }

        public String lastRunTime
        {
            get
            {
                return m_lastRunTime;
            }
            set
            {
                if (value != m_lastRunTime)
                {
                    m_lastRunTime = value;
                    NotifyPropertyChanged("lastRunTime");
                }
            }
        }

        public String weekTotalTime
        {
            get
            {
                return m_weekTotalTime;
            }
            set
            {
                if (value != m_weekTotalTime)
                {
                    m_weekTotalTime = value;
                    NotifyPropertyChanged("weekTotalTime");
                }
            }
        }

        public String totalTime
        {
            get
            {
                return m_totalTime;
            }
            set
            {
                if (value != m_totalTime)
                {
                    m_totalTime = value;
                    NotifyPropertyChanged("totalTime");
                }
            }
        }

        /// <summary>
        /// Bound enable state for the operation buttons; the constructor's CODE and PRESELL branch
        /// is what sets it false here.
        /// </summary>
        public Boolean OperateButtonEnabled
        {
            get
            {
                return m_operateButtonEnabled;
            }
            set
            {
                if (value != m_operateButtonEnabled)
                {
                    m_operateButtonEnabled = value;
                    NotifyPropertyChanged("OperateButtonEnabled");
                }
            }
        }

        public Boolean startButtonEnabled
        {
            get
            {
                return m_startButtonEnabled;
            }
            set
            {
                if (value != m_startButtonEnabled)
                {
                    m_startButtonEnabled = value;
                    NotifyPropertyChanged("startButtonEnabled");
                }
            }
        }


        public void initGameAchieveList(GameAchievementList allGameAchieveList)
        {

        }

        /// <summary>
        /// gameId, gameEngName, gameName, gameParent, installType, gameRating and manualUri must be
        /// present, because ToString is called on them directly. For non-CODE, non-PRESELL games,
        /// iniVer and shellVer must also be present. Only communityGameId, patchVer and
        /// productImage are checked for null. The INI and GameShell fetches run synchronously
        /// inside the constructor.
        /// </summary>
        public Game(JsonObject _jobject)
        {
            jobject = _jobject;
            /**
             * 将JSON数据转化为Game的各种属性
             * */
            m_gameID = jobject["gameId"].ToString();
            // A missing communityGameId becomes an empty string, which gameTimeIni later sends as
            // the community id.
            m_CommunityGameID = jobject["communityGameId"] == null ? String.Empty : jobject["communityGameId"].ToString();
            m_name = jobject["gameEngName"].ToString();
            m_chineseName = jobject["gameName"].ToString();

            // A parent of "0" means the game has no parent and is stored as null.
            if (jobject["gameParent"].ToString() != "0")
            {
                m_gameParent = jobject["gameParent"].ToString();
            }
            else
            {
                m_gameParent = null;
            }
            m_installType = InstallTypeHelper.convert(jobject["installType"].ToString());
            //sheduleg在startPage被桉完成所以从那个界面加到myLibary的打算是刚开始下载所以处于未开始状态
            status = GameStatus.Initial;
            m_gameRating = jobject["gameRating"].ToString();

            // Passing the value through Uri makes a malformed forumUrl setting throw
            // UriFormatException before the text is stored.
            forumUri = new Uri(Properties.Settings.Default.forumUrl).ToString();

            // Without patchVer in the record, m_patchVer stays 0.
            if (jobject["patchVer"] != null)
            {
                m_patchVer = Convert.ToInt32(jobject["patchVer"].ToString());
            }

            //初始化数据
            gameInfo = GameInfoFile.readFile(m_gameID);
            // Example: a stored iniFileVersion of "3" with iniVer 4 fetches the INI. A null stored
            // version converts to 0, so any nonzero server version triggers a fetch. CODE and
            // PRESELL games skip both checks.
            if (m_installType != InstallType.CODE && m_installType != InstallType.PRESELL)
            {
                iniVer = Convert.ToInt32(jobject["iniVer"].ToString());
                gameShellVer = Convert.ToInt32(jobject["shellVer"].ToString());
                if (Convert.ToInt32(gameInfo.iniFileVersion) != iniVer)
                {
                    downloadIni();
                }

                if (Convert.ToInt32(gameInfo.gameShellVersion) != gameShellVer)
                {
                    downloadGameshell();
                }
            }
            


            //说明书
            if (jobject["manualUri"].ToString() != String.Empty)
            {
                m_mannualUri = new Uri(jobject["manualUri"].ToString().Replace("public://", Properties.Settings.Default.mainPageUrl + "/sites/default/files/"));
            }

            // Labels go straight to the backing fields here; install types other than GREEN and
            // SIMPLE leave them null.
            if (m_installType == InstallType.GREEN)
            {
                m_deleteButtonContent = UI_GREEN_DELETE_BUTYON_CONTENT;
                m_downloadButtonContent = UI_GREEN_DOWNLOAD_BUTYON_CONTENT;
                m_cheackButtonContent = UI_GREEN_CHECK_BUTYON_CONTENT;
            }
            else if (m_installType == InstallType.SIMPLE)
            {
                m_deleteButtonContent = UI_INSTALL_DELETE_BUTYON_CONTENT;
                m_downloadButtonContent = UI_INSTALL_DOWNLOAD_BUTYON_CONTENT;
                m_cheackButtonContent = UI_INSTALL_CHECK_BUTYON_CONTENT;
            }
            else if (m_installType == InstallType.CODE || m_installType == InstallType.PRESELL)
            {
                // This goes through the property, so unlike the labels above it also raises a
                // change event.
                OperateButtonEnabled = false;
            }

            //获取大图
            if (jobject["productImage"] != null)
            {
                string productImageAddress = jobject["productImage"].ToString().Replace("public://", Properties.Settings.Default.mainPageUrl + "/sites/default/files/");
                // Colons are removed because Windows file names cannot contain them; for example,
                // "Foo: Bar" becomes "Foo Bar_ProductImage.bmp".
                m_productImage = m_name.Replace(":", "") + "_ProductImage.bmp";
                if (ImageHelper.findImage(m_productImage))
                {
                    productImageUri = ImageHelper.creatImageSourceUri(m_productImage, true);
                }
                else
                {
                    // On a cache miss the download runs on the HTTP scheduler, and the completion
                    // sets productImageUri, whose change event updates bound images. A failed
                    // download falls back to the client's default image.
                    App.httpSheduler.EnqueueNetworkJob(() =>
                    {
                        return HttpClient.getInstance().downloadImage(productImageAddress, m_productImage);
                    }, operation =>
                    {
                        if (!operation.Result)
                        {
                            productImageUri = Client.getInstance().DefaultImage;
                        }
                        else
                        {
                            productImageUri = ImageHelper.creatImageSourceUri(m_productImage, true);
                        }
                    }); 
                }
            }
        }

        /// <summary>
        /// Start button caption; it begins as the start text.
        /// </summary>
        public string gameButtonContent
        {
            get
            {
                return m_gameButtonContent;
            }

            set
            {
                if (value != m_gameButtonContent)
                {
                    m_gameButtonContent = value;
                    NotifyPropertyChanged("gameButtonContent");
                }
            }
        }

        /// <summary>
        /// startStopDownloading toggles this flag. The backup, recover, upload and download
        /// commands clear it once their suspend job completes.
        /// </summary>
        public bool isDownloading
        {
            get
            {
                return m_isDownloading;
            }

            set
            {
                if (value != m_isDownloading)
                {
                    m_isDownloading = value;
                    NotifyPropertyChanged("isDownloading");
                }
            }
        }

        public bool canStart
        {
            get
            {
                return m_canStart;
            }

            set
            {
                if (value != m_canStart)
                {
                    m_canStart = value;
                    NotifyPropertyChanged("canStart");
                }
            }
        }

        /// <summary>
        /// Raises this class's PropertyChanged with the given property name; the null check skips
        /// raising when there are no subscribers.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public bool canStop
        {
            get
            {
                return m_canStop;
            }

            set
            {
                if (value != m_canStop)
                {
                    m_canStop = value;
                    NotifyPropertyChanged("canStop");
                }
            }
        }

        public string downSpeed
        {
            get
            {
                return m_downSpeed;
            }

            set
            {
                if (value != m_downSpeed)
                {
                    m_downSpeed = value;
                    NotifyPropertyChanged("downSpeed");
                }
            }
        }

        /// <summary>
        /// Exposes the m_downloadedSize auto-property under the binding name downloadSize.
        /// </summary>
        public string downloadSize
        {
            get
            {
                return m_downloadedSize;
            }

            set
            {
                if (value != m_downloadedSize)
                {
                    m_downloadedSize = value;
                    NotifyPropertyChanged("downloadSize");
                }
            }
        }

        /// <summary>
        /// Setting this renames the game for every path built from gameName: the local folder, the
        /// desktop shortcut check, the Local save path and the product image file name of a later
        /// construction.
        /// </summary>
        public String gameName
        {
            get
            {
                return m_name;
            }

            set
            {
                if (value != m_name)
                {
                    m_name = value;
                    NotifyPropertyChanged("gameName");
                }
            }
        }

        /// <summary>
        /// The text and integer forms of the progress are stored separately; setting one does not
        /// update the other.
        /// </summary>
        public String completePercentage
        {
            get
            {
                return m_completePercentage;
            }

            set
            {
                if (value != m_completePercentage)
                {
                    m_completePercentage = value;
                    NotifyPropertyChanged("completePercentage");
                }
            }
        }

        public int completePercentageInt
        {
            get
            {
                return m_completePercentageInt;
            }

            set
            {
                if (value != m_completePercentageInt)
                {
                    m_completePercentageInt = value;
                    NotifyPropertyChanged("completePercentageInt");
                }
            }
        }

        /// <summary>
        /// Unlike the scalar properties, the list setters raise a change on every assignment, even
        /// when the same instance is assigned again.
        /// </summary>
        public NewsList NewsList
        {
            get
            {
                return newsList;
            }

            set
            {
                newsList = value;
                NotifyPropertyChanged("NewsList");
            }
        }

        public DLCList DLCList
        {
            get
            {
                return dLCList;
            }

            set
            {
                dLCList = value;
                NotifyPropertyChanged("DLCList");
            }
        }

        public GameAchievementList GameAchvs
        {
            get
            {
                return gameAchvs;
            }
            set
            {
                gameAchvs = value;
                NotifyPropertyChanged("GameAchvs");
            }
        }

        private String m_completePercentage = String.Empty;

        /// <summary>
        /// Command entry points take the game as an argument; this one hands it to GameManager to
        /// launch.
        /// </summary>
        public static void startGame(Game game)
        {
            GameManager.getInstance().lanchGame(game);
        }

        public static void synStoreFile(Game game)
        {
        }

        public static void uploadFile(Game game)
        {
        }

        public static void checkGameFile(Game game)
        {
            GameManager.getInstance().checkGame(game);
        }

        public static void downloadGameFile(Game game)
        {
            GameManager.getInstance().downloadGame(game);
        }

        public static void deleteGameFile(Game game)
        {
            GameManager.getInstance().deleteGame(game);
        }

        /// <summary>
        /// If the launcher reports the game as not installed, this only shows a warning. After the
        /// user answers Yes, the metafile is removed through DownloadServer before GameManager
        /// uninstalls the game.
        /// </summary>
        public static void uninstall(Game game)
        {
            Lancher mylancher = game.getLancher();
            if (mylancher.installed() == true)
            {
                if (Microsoft.Windows.Controls.MessageBox.Show("是否卸载该游戏在硬盘上的文件？ 此操作将导致游戏不可用", "星云游戏", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    DownloadServer.getInstance().deleteMetafile(game);
                    GameManager.getInstance().uninstallGame(game);
                }
            }
            else
            {
                Microsoft.Windows.Controls.MessageBox.Show("游戏尚未安装！", "星云游戏", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        public static void revoke(Game game)
        {
            GameManager.getInstance().revokeGame(game);
        }

        private Ini.IniFile inifile;

        private Lancher lancher;
        /// <summary>
        /// Creates the Lancher on first request and returns that same instance for the rest of this
        /// Game's life.
        /// </summary>
        public Lancher getLancher()
        {
            if (lancher == null)
            {
                lancher = new Lancher(this);
            }
            return lancher;
        }

        /// <summary>
        /// Warns when the game is not installed. Otherwise it skips creation when a .url file named
        /// after gameName already exists on the desktop.
        /// </summary>
        public void createShotCut(Game game)
        {
            Lancher mylancher = game.getLancher();
            if (mylancher.installed() == true)
            {
                if (!File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\" + game.gameName + ".url"))
                {
                    game.getLancher().CreateShortcutToDesktop();
                }
                else
                {
                    Microsoft.Windows.Controls.MessageBox.Show("你已经创建该游戏的桌面快捷方式！", "星云游戏", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
            else
            {
                Microsoft.Windows.Controls.MessageBox.Show("游戏尚未安装！", "星云游戏", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// explorer's /select switch opens the parent folder with the game folder highlighted, and
        /// the quotes keep paths containing spaces intact.
        /// </summary>
        public static void openLocalFolder(Game game)
        {
            string localPath = UserDir.downloadGameDir + "\\" + game.gameName;
            if (Directory.Exists(localPath))
            {
                Process process = new Process();
                process.StartInfo.FileName = "explorer.exe";
                process.StartInfo.Arguments = "/select,\"" + localPath + "\"";
                process.Start();
            }
            else
            {
                Microsoft.Windows.Controls.MessageBox.Show("该游戏的下载目录目前不存在！", "星云游戏", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        public static void backup(Game game)
        {
            backupRecover(game, true);
        }

        public static void recover(Game game)
        {
            backupRecover(game, false);
        }

        /// <summary>
        /// Queues a suspend of the game's download on the download scheduler. Only after that job
        /// completes does it clear isDownloading and publish the event, so handlers run with the
        /// download paused. isBackup tells handlers whether to back up or recover.
        /// </summary>
        private static void backupRecover(Game game, bool isBackup)
        {
            App.downloadSheduler.EnqueueNetworkJob(() =>
            {
                DownloadServer.getInstance().suspend(game.m_gameID);
            },
            operation =>
            {
                game.isDownloading = false;
                IoC.Get<IEventAggregator>().Publish(new BackupRecoverEvent(game.gameName, isBackup));
            });

        }
        public static void upload(Game game)
        {
            uploadDownload(game, true);
        }

        public static void download(Game game)
        {
            uploadDownload(game, false);
        }

        /// <summary>
        /// Same sequence as backupRecover. The event also carries m_savePath, which is null unless
        /// uIConfig resolved a save location.
        /// </summary>
        private static void uploadDownload(Game game, bool isUpload)
        {
            App.downloadSheduler.EnqueueNetworkJob(() =>
            {
                DownloadServer.getInstance().suspend(game.m_gameID);
            },
            operation =>
            {
                game.isDownloading = false;
                IoC.Get<IEventAggregator>().Publish(new UploadDownloadEvent(game.m_gameID, game.gameName, isUpload, game.m_savePath));
            });
        }

        /// <summary>
        /// Calls update on the game's serial list, then publishes that same list instance to the
        /// serial view.
        /// </summary>
        public static void viewSerial(Game game)
        {
            game.serialList.update(game.m_gameID);
            IoC.Get<IEventAggregator>().Publish(new ShowSerialViewEvent(game.serialList));
        }
        /// <summary>
        /// Opens forumUri through the shell, which uses the default handler for the URL.
        /// </summary>
        public static void viewForum(Game game)
        {
            Process.Start(game.forumUri);
        }
        public static void viewgameManual(Game game)
        {
            if (game.m_mannualUri != null)
            {
                Process.Start(game.m_mannualUri.AbsoluteUri);
            }
            else
            {
                Microsoft.Windows.Controls.MessageBox.Show("游戏目前没有游戏手册！", "星云游戏", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        //stop/start function
        public static void startStopDownloading(Game game)
        {
            // The flag flips at once, so bound controls show the new state before the queued
            // suspend or resume job runs; the completion callbacks do nothing.
            if (game.isDownloading == true)
            {
                game.isDownloading = false;
                App.downloadSheduler.EnqueueNetworkJob(() =>
                {
                    DownloadServer.getInstance().suspend(game.m_gameID);
                }, operation =>
                {
                });
            }
            else
            {
                game.isDownloading = true;
                App.downloadSheduler.EnqueueNetworkJob(() =>
                {
                    DownloadServer.getInstance().resume(game.m_gameID);
                }, operation =>
                {
                });
            }
        }

        /// <summary>
        /// Requests play time for m_CommunityGameID on the HTTP scheduler. A null result is
        /// replaced by a default GameTime, so the completion rewrites all three labels in every
        /// case.
        /// </summary>
        public void gameTimeIni()
        {
            App.httpSheduler.EnqueueNetworkJob(() =>
            {
                return HttpClient.getInstance().getGameTime(m_CommunityGameID);
            }, operation =>
            {
                GameTime result = operation.Result;
                if (result == null)
                {
                    result = new GameTime();
                }
                totalTime = "总游戏时间： " + result.totalTime;
                weekTotalTime = "本周游戏时间：" + result.weekTotalTime;
                lastRunTime = "最后游戏时间：" + result.lastRunTime;
            });

        }

        /// <summary>
        /// Per-game record loaded through GameInfoFile; it holds the INI and GameShell versions
        /// last fetched and is saved after each fetch.
        /// </summary>
        public GameInfo gameInfo
        {
            get;
            set;
        }

        public bool isLocal
        {
            get
            {
                return m_isLocal;
            }

            set
            {
                if (value != m_isLocal)
                {
                    m_isLocal = value;
                    NotifyPropertyChanged("isLocal");
                }
            }
        }


        /// <summary>
        /// Bound remaining-time text, stored in the m_remainTime auto-property.
        /// </summary>
        public String remainTime
        {
            get
            {
                return m_remainTime;
            }

            set
            {
                if (value != m_remainTime)
                {
                    m_remainTime = value;
                    NotifyPropertyChanged("remainTime");
                }
            }
        }

        private Boolean m_isLocal = false;

        /// <summary>
        /// Plain public fields; changing them raises no PropertyChanged, so bindings to them do not
        /// refresh.
        /// </summary>
        public Int32 processID;
        public bool isAddToTask = false;
        public bool isDownloaded = false;
    }
}
