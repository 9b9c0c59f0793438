using System.Windows;

namespace seldanix.Views
{
    /// <summary>
    /// SearchLocalGameView.xaml 的交互逻辑: the search dialog, shown modally by LocalGameListViewModel.
    /// </summary>
    public partial class SearchLocalGameView : Window
    {
        public SearchLocalGameView()
        {
            InitializeComponent();
        }
    }
}
