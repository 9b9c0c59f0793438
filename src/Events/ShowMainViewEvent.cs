namespace seldanix.Events
{
    /// <summary>
    /// A plain relaunch after login brings the main window back.
    /// </summary>
    class ShowMainViewEvent
    {
        public ShowMainViewEvent()
        {

        }
    }

    /// <summary>
    /// Opens the product registration window; both fields may be null.
    /// </summary>
    class ShowRegistSerialViewEvent
    {
        public string gameId;
        public string status;

        public ShowRegistSerialViewEvent(string _gameId, string _status)
        {
            this.gameId = _gameId;
            this.status = _status;
        }
    }
}
