/*
 * Code-behind for a WPF user control whose constructor only loads its XAML content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace seldanix.Views
{
    /// <summary>
    /// WebBrowserView.xaml 的交互逻辑
    /// </summary>
    public partial class WebBrowserView : UserControl
    {
        public WebBrowserView()
        {
            InitializeComponent();          
        }
    }
}
