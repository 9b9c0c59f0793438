namespace seldanix.Views {
    using System.Windows.Controls;

    /// <summary>
    /// GameManagerView
    /// </summary>
    public partial class GameManagerView : UserControl {
        public GameManagerView() {
            InitializeComponent();
        }
    }
}
