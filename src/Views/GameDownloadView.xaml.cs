/*
 * Code-behind for the game download view that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;

namespace seldanix.Views
{
    public partial class GameDownloadView : System.Windows.Controls.UserControl
    {
        public GameDownloadView()
        {
            InitializeComponent();
        }
    }
}
