using System.Windows;
using System.Management;

namespace seldanix.Views
{
    /// <summary>
    /// Interaction logic for ProcessView.xaml
    /// </summary>
    public partial class ProcessView : Window
    {
        /// <summary>
        /// Only loads the XAML window; this code-behind adds no logic.
        /// </summary>
        public ProcessView()
        {
            InitializeComponent();
        }
    }
}
