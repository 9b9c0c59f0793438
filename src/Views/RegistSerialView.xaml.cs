using System.Windows;

namespace seldanix.Views
{
    /// <summary>
    /// Interaction logic for RegistSerialView.xaml
    /// </summary>
    public partial class RegistSerialView : Window
    {
        public RegistSerialView()
        {
            InitializeComponent();
        }
    }
}
