/*
 * Message that says whether to show or hide the progress window, with an optional title that
 * defaults to null.
 */
namespace seldanix.Events
{
    class ShowProcessWindowEvent
    {
        public bool isShow;//显示或隐藏进度展示窗口
        public string title;
        public ShowProcessWindowEvent(bool _isShow,string _title = null)
        {
            this.isShow = _isShow;
            this.title = _title;
        }
    }
}
