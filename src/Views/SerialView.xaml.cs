using System.Windows;

namespace seldanix.Views
{
    /// <summary>
    /// Interaction logic for SerialView.xaml
    /// </summary>
    public partial class SerialView : Window
    {
        public SerialView()
        {
            InitializeComponent();
        }
    }
}
