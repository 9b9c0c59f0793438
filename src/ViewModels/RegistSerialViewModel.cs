/*
 * Dialog model for entering a product serial and sending it to the server through HttpClient on
 * the shared network scheduler. regist reads Serial and queues the request. In the callback it
 * either shows the first error message, or shows the server's reply, asks Client to reload the
 * game list and closes the dialog.
 */
using System;
using System.Windows;
using Caliburn.Micro;

namespace seldanix.ViewModels
{
    /// <summary>
    /// 注册产品: registers a product serial for the user.
    /// </summary>
    class RegistSerialViewModel : Screen
    {
        private string gameId;
        private string status;
        private string serial;

        public RegistSerialViewModel(string _gameId, string _status)
        {
            DisplayName = "注册产品";
            gameId = _gameId;
            status = _status;
        }

        public string Serial
        {
            set
            {
                this.serial = value;
                this.NotifyOfPropertyChange(() => this.Serial);
            }
            get
            {
                return this.serial;
            }
        }

        /// <summary>
        /// 提交序列号：显示服务器的答复，成功后刷新游戏列表并关闭窗口
        /// </summary>
        public void regist()
        {
            // The text is captured and trimmed before queuing, so the job uses the value from the
            // moment of the click. A null Serial becomes an empty string.
            string typedSerial = (Serial ?? "").Trim();
            App.httpSheduler.EnqueueNetworkJob(() =>
            {
                return HttpClient.getInstance().registSerial(typedSerial);
            }, operation =>
            {
                if (operation.Exception != null)
                {
                    // The task wraps failures in an AggregateException. Only the first inner
                    // message is shown, and the dialog stays open for another try.
                    Microsoft.Windows.Controls.MessageBox.Show(operation.Exception.InnerExceptions[0].Message, "注册产品", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                Microsoft.Windows.Controls.MessageBox.Show(operation.Result, "注册产品", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // On success the game list is reloaded before the dialog closes, so the list
                // reflects the registration.
                Client.getInstance().updateGameList();
                TryClose();
            });
        }
    }
}
