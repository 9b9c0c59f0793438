using Caliburn.Micro;

namespace seldanix.ViewModels
{
    /// <summary>
    /// Shows a game's serials, each with its copy button.
    /// </summary>
    class SerialViewModel : Screen
    {
        public SerialList SerialList { get; private set; }

        public SerialViewModel(SerialList serialList)
        {
            DisplayName = "序列号";
            SerialList = serialList;
        }
    }
}
