/*
 * Code-behind for the upload and download window; it only loads the layout defined in XAML.
 */
using System.Windows;

namespace seldanix.Views
{
    /// <summary>
    /// UploadDownloadView.xaml 的交互逻辑
    /// </summary>
    public partial class UploadDownloadView : Window
    {
        public UploadDownloadView()
        {
            InitializeComponent();
        }
    }
}
