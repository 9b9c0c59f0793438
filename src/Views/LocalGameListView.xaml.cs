/*
 * Code-behind for the local game list view, which only loads its XAML layout and adds no further
 * logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Caliburn.Micro;
using seldanix.Service;

namespace seldanix.Views
{
    public partial class LocalGameListView : System.Windows.Controls.UserControl
    {
        public LocalGameListView()
        {
            InitializeComponent();
        }
    }
}
