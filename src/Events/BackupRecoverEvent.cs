namespace seldanix.Events
{
    /// <summary>
    /// Opens the backup (isBackup true) or restore window for a game folder.
    /// </summary>
    class BackupRecoverEvent
    {
        public string gameName;
        public bool isBackup;

        public BackupRecoverEvent(string _gameName, bool _isBackup)
        {
            this.gameName = _gameName;
            this.isBackup = _isBackup;
        }
    }

    /// <summary>
    /// Opens the cloud-save window: upload (isUpload true) or restore the save folder.
    /// </summary>
    class UploadDownloadEvent
    {
        public string gameID;
        public string gameName;
        public bool isUpload;
        public string savePath;

        public UploadDownloadEvent(string _gameID, string _gameName, bool _isUpload, string _savePath)
        {
            this.gameID = _gameID;
            this.gameName = _gameName;
            this.isUpload = _isUpload;
            this.savePath = _savePath;
        }
    }
}
