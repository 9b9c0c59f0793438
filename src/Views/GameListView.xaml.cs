/*
 * Code-behind for the control that lists games from the user's library in a ListBox. A button's
 * click opens that button's own context menu directly below it. News hyperlinks open in the
 * system's default browser.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace seldanix.Views
{
    /*
     * 用户游戏库里面的游戏展示
     * ListBox 里面的选项 
     * 
     * */
    /// <summary>
    /// Interaction logic for GameListView.xaml
    /// </summary>
    public partial class GameListView : UserControl
    {
        public GameListView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsEnabled = true;
            (sender as Button).ContextMenu.PlacementTarget = (sender as Button);
            (sender as Button).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            (sender as Button).ContextMenu.IsOpen = true;
        }

        private void BindingGameList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// 新闻链接在浏览器中打开
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
            // Marking the event handled keeps the control from also navigating to the link itself.
            e.Handled = true;
        }

    }
}
