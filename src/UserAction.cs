namespace seldanix
{
    /// <summary>
    /// The number of each action is what the user-action log and its upload carry.
    /// </summary>
    enum ActionType
    {
        ACTION_CLIENT_LOGIN = 1,
        ACTION_GAME_EXIT = 2
    }

    /// <summary>
    /// One line of the user-action log: type, object and the time in Unix seconds.
    /// </summary>
    class UserAction
    {
        public ActionType m_actionType;
        public object m_actionObject;
        public string m_createTime;

        public UserAction(ActionType _actionType, object _actionObject)
        {
            this.m_actionType = _actionType;
            this.m_actionObject = _actionObject;
            this.m_createTime = TimeHelper.timeStamp();
        }
    }
}
