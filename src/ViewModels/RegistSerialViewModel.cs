using System;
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

        public RegistSerialViewModel(string _gameId, string _status)
        {
            DisplayName = "注册产品";
            gameId = _gameId;
            status = _status;
        }
    }
}
