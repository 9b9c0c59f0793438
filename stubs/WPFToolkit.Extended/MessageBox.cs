// Stand-in for the Extended WPF Toolkit's MessageBox, written for this project: only the one
// Show overload the client uses; it hands on to System.Windows.MessageBox.
using System.Windows;

namespace Microsoft.Windows.Controls
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return System.Windows.MessageBox.Show(messageText, caption, button, icon);
        }
    }
}
