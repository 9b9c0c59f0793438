/*
 * Code-behind for a window that can be dragged by pressing the left mouse button anywhere on it,
 * with button handlers that minimize or close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace seldanix.Views
{
    /// <summary>
    /// BackupRecoverView.xaml 的交互逻辑
    /// </summary>
    public partial class BackupRecoverView : Window
    {
        public BackupRecoverView()
        {
            InitializeComponent();
        }

        private void Window_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove must be called while the left button is down, so other buttons are ignored
            // here.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
                this.DragMove();
        }

        private void minimizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
