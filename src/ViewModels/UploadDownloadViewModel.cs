/*
 * A dialog screen that either uploads a game's save folder as a zip or restores it from a
 * downloaded zip; the mode is fixed in the constructor and recorded in Title. uploadDownload
 * validates and confirms, then startUploadDownloadTask closes the dialog, shows a progress window
 * and runs the transfer on a background task. A continuation on the UI context then reports the
 * result. An upload queues a resumable put, and the background task blocks on uploadFinished until
 * client_PutFinished or the queue callback sets it. A restore reads a URL from a per-game text
 * file, downloads the zip and unzips it into Path.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using Caliburn.Micro;
using Qiniu.IO.Resumable;
using Qiniu.RPC;
using Qiniu.RS;
using Microsoft.Windows.Controls;
using MessageBox = Microsoft.Windows.Controls.MessageBox;

using System.Net;
using System.IO;
using seldanix.Service;
using System.Threading.Tasks;

namespace seldanix.ViewModels
{
    class UploadDownloadViewModel : Caliburn.Micro.Screen
    {
        private FolderBrowserDialog openFolderDialog;
        private String title;
        private String description;
        private String path;

        /// <summary>
        /// Set only by DownloadFromCloud and read by the restore step; the upload code uses local
        /// variables of the same name instead.
        /// </summary>
        private String zipPath;

        private string gameID;
        private string gameName;

        private string saveZipName;
        private string savePath;
        private string deleteFileUrl;

        // Set when the queued upload has ended: true only when the server kept the save.
        private TaskCompletionSource<bool> uploadFinished = new TaskCompletionSource<bool>();

        /// <summary>
        /// Title doubles as the mode flag: comparing it with uploadString picks the upload or
        /// restore branch, so changing these texts changes behaviour.
        /// </summary>
        private readonly String uploadString = "存档上传";
        private readonly String downloadString = "存档恢复";

        public UploadDownloadViewModel(string _gameID, string _gameName, Boolean isUpload,string _savePath)
        {
             gameID = _gameID;
             gameName = _gameName;
             
             savePath = _savePath;

             if (isUpload)
             {
                 Title = uploadString;
                 Description = "游戏存档位置（路径不可修改，此目录下的文件会被上传）";
             }
             else
             {
                 Title = downloadString;
                 Description = "恢复存档位置（路径不可修改，存档文件会被同步到此目录）";
                
             }
             // The dialog starts at savePath and Path mirrors it, so Path is null only if savePath
             // was null.
             openFolderDialog = new FolderBrowserDialog();
             openFolderDialog.SelectedPath = savePath;
             Path = openFolderDialog.SelectedPath;

        }

        public void browse()
        {

            // Cancelling the dialog leaves Path as it was.
            DialogResult result = openFolderDialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.Path = openFolderDialog.SelectedPath;
            }

        }
        private void startUploadDownloadTask(string sourcePath,string processWindowString,string faultString,string successString)
        {
            this.TryClose();
            Client.getInstance().showProcessWindow(processWindowString);

            // The work runs off the UI thread, so blocking on uploadFinished.Task.Result below
            // does not freeze the window.
            Task.Factory.StartNew(() =>
            {
                if (Title == uploadString)
                {
                    UploadToCloud();
                    if (!uploadFinished.Task.Result)
                    {
                        // Throwing here turns a reported upload failure into a faulted task, so
                        // the continuation takes its warning branch.
                        throw new IOException(StatusText);
                    }
                }
                else
                {
                    // A failed download leaves no new zip, so nothing is restored.
                    if (!DownloadFromCloud())
                    {
                        throw new IOException("存档下载失败");
                    }


                    if (!Directory.Exists(Path))
                    {
                        Directory.CreateDirectory(Path);
                    }
                    Service.ClientFileOperate.unzipFile(zipPath, Path);

                }
            }).ContinueWith(ant => 
            {
                // This continuation runs on the synchronization context captured when this method
                // is called, so closing the progress window and showing message boxes happen on
                // that thread.
                Client.getInstance().closePrecessWindow();

                // ant.Exception is the AggregateException of the faulted task; it is logged before
                // the warning is shown.
                if (ant.Exception != null)
                {
                    ErrorSevice.WirteExceptionToFile(ant.Exception);
                    MessageBox.Show(faultString, "星岚平台",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                MessageBox.Show(successString, "星岚平台",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }, TaskScheduler.FromCurrentSynchronizationContext());

        }

        public void uploadDownload()
        {
            if (Path == null)
            {
                MessageBox.Show("您还没选择路径", "星岚平台",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (Title == uploadString)
            {
                // The zip is built before the user confirms, and the size check below opens Path +
                // ".zip", so the zip step and that path must agree.
                if (Directory.Exists(Path) && Service.ClientFileOperate.zipFile(Path))
                {
                        var result = MessageBox.Show("确定要上传存档？之前的存档会被覆盖",
                        "星岚平台",
                        MessageBoxButton.OKCancel, MessageBoxImage.Question);

                        if ((result == MessageBoxResult.OK))
                        {
                            string zipPath = Path + ".zip";

                            System.IO.FileInfo zipInfo = new System.IO.FileInfo(zipPath);
                            long len = zipInfo.Length;

                            // The limit is 10485760 bytes; a zip of exactly that size passes, and
                            // one byte more is refused.
                            long maxLength = 10*1024*1024;

                            if (len > maxLength)
                            {

                                MessageBox.Show("您上传的文件超过了指定大小，上传失败", "星岚平台",
                                      MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;

                            }

                            startUploadDownloadTask(Path, "正在上传存档 "+gameName, "遇到错误，存档上传失败", "存档上传成功");
                            
                        }
                }
                else
                {
                    MessageBox.Show("存档文件不存在，请检查本地存档文件", "星岚平台",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                // The server is asked first; a false answer ends the restore here without any
                // message from this method.
                if (HttpClient.getInstance().NotifyZallavexOfSavefileDownload(gameID, gameName))
                {
                    var result = MessageBox.Show("确定要恢复存档？本地存档会被覆盖",
                    "星岚平台",
                    MessageBoxButton.OKCancel, MessageBoxImage.Question);

                    if (result == MessageBoxResult.OK)
                    {

                        startUploadDownloadTask(Path, "正在恢复存档 " + gameName, "遇到错误，存档恢复失败", "存档恢复成功");

                    }
                }
            }
        }

        private string _StatusText = "";
        public string StatusText
        {
            get { return _StatusText; }
            set
            {
                _StatusText = value;
                this.NotifyOfPropertyChange(()=>this.StatusText);

            }
        }

        public void ResumablePutFile(string bucket, String key, string fname)
        {
            PutPolicy put = new PutPolicy(bucket, 3600);
            String upToken = put.Token(null);

            Settings setting = new Settings(256 * 1024, 3);
            ResumablePutExtra extra = new ResumablePutExtra();
            extra.Bucket = bucket;

            // The type is the text after the last dot, for example "zip" from "D:\saves\game.zip";
            // a name with no dot gives the whole name, and only "zip" sets a MIME type.
            var fileType = fname.Substring(fname.LastIndexOf(".") + 1);
            switch (fileType)
            {
                case "zip":
                    extra.MimeType = "application/zip";
                    break;
            }

            ResumablePut client = new ResumablePut(setting, extra);
            // The progress fraction is shown as a percentage with two decimals, so 0.4567 becomes
            // 45.67%.
            client.Progress += p => 
            {   
                StatusText = String.Format("上传进度: {0:f}%", p * 100)                
                ; };            

            client.PutFinished += client_PutFinished;

            StatusText = "上传开始...";

            // Each upload is stored under a new GUID key.
            App.fileUploadSheduler.EnqueueNetworkJob(() => client.PutFile(upToken, fname, Guid.NewGuid().ToString())
            ,(operation)=>
            {
                StatusText+="...";
                // An upload that ended without PutFinished counts as failed.
                uploadFinished.TrySetResult(false);
            });


        } 

        public void DownloadSaveFile(string address,string fileName)
        {
            // DownloadFile blocks until done and overwrites an existing file; its exceptions reach
            // the catch in DownloadFromCloud.
            using (WebClient client = new WebClient())
            {
                client.DownloadFile(address,fileName);
            }
        }

        /// <summary>
        /// Caliburn.Micro uses this as the guard for UploadToCloud. It is cleared when an upload
        /// starts and set again only in client_PutFinished.
        /// </summary>
        public bool CanUploadToCloud { get; set; }
        public void UploadToCloud()
        {
            this.CanUploadToCloud = false;
            this.NotifyOfPropertyChange(() => this.CanUploadToCloud);

            string zipPath = this.Path + ".zip";

            ResumablePutFile(HttpClient.QiniuBucketStringSave, "", zipPath);
        }

        public bool CanDownloadFromCloud { get; set; }
        public bool DownloadFromCloud()
        {
            try
            {
                this.CanDownloadFromCloud = false;
                this.NotifyOfPropertyChange(() => this.CanDownloadFromCloud);


                string fzip = gameName + ".zip";

                // The zip path is kept in the field so that the restore step in
                // startUploadDownloadTask can unzip the same file.
                zipPath = UserDir.saveDir.ToString() + "\\" + fzip;

                String fileDir = UserDir.saveDir.ToString();
                String fileName = gameName + ".txt";
                String filePath = fileDir + "\\" + fileName;

                // Only the first line of the per-game text file in saveDir is read; an empty file
                // gives a null line, which throws and is caught below.
                StreamReader sr = new StreamReader(filePath);
                string line = sr.ReadLine();
                sr.Close();

                string find = "http://";

                int beginIdx = line.IndexOf(find);
                if (beginIdx < 0)
                    return false;

                string fileUrl = line.Substring(beginIdx, line.IndexOf("\"", beginIdx) - beginIdx);

                DownloadSaveFile(fileUrl, zipPath);
                return true;
            }
            catch (Exception e)
            {
                // Any failure, including a missing text file, shows this warning and returns
                // false; the caller then throws, so its own failure message follows.
                MessageBox.Show("找不到存档文件，您还没有上传存档或是服务器错误\n",
                    "星岚平台", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

        }

        public String Title
        {
            get { return title; }
            set
            {
                title = value;
                this.NotifyOfPropertyChange(() => this.Title);

            }
        }


        public String Description
        {
            get { return description; }
            set
            {
                description = value;
                this.NotifyOfPropertyChange(() => this.Description);
            }
        }

        public String Path
        {
            get { return path; }
            set
            {
                path = value;
                this.NotifyOfPropertyChange(() => this.Path);
            }
        }

        private void client_PutFinished(object o, CallRet ret)
        {
            // ret.OK covers only the transfer; the server notification's answer decides the final
            // outcome stored in uploadFinished.
            if (ret.OK)
            {

                var result = HttpClient.getInstance().NotifyZallavexOfSavefileUpload(ret.Response,gameID, gameName);

                if (result == true)
                {
                    StatusText = "上传完成";
                }
                else
                {
                    StatusText = "上传失败，请查看是否登录星岚，并重试";
                }
                uploadFinished.TrySetResult(result);

            }
            else
            {
                StatusText = "上传失败，请重试";
                uploadFinished.TrySetResult(false);
            }

            // The upload guard is set again whether the upload succeeded or failed.
            this.CanUploadToCloud = true;
            this.NotifyOfPropertyChange(() => this.CanUploadToCloud);
        }
    }
}
