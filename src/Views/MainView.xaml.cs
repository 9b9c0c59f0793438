/*
 * Code-behind for the main window. It lets the window be dragged with the left mouse button,
 * restores and focuses it through the show-window command, and keeps the exit command always
 * available. It also opens a button's context menu below the button and shows a tray balloon.
 */
using System.IO.Pipes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using seldanix.Windows;

namespace seldanix.Views {
  public partial class MainView : Window {

    public MainView() {
      InitializeComponent();
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e) {
      if (e.ChangedButton == MouseButton.Left) {
        DragMove();
      }
    }

    private void CommandBinding_ShowWindow(object sender, ExecutedRoutedEventArgs e) {
      // Restores from minimized first, so that Show and Activate bring the window back on screen
      // and to the front.
      if (this.WindowState == WindowState.Minimized) {
        this.WindowState = WindowState.Normal;
      }
      this.Show();
      this.Activate();
    }

    public void CanExitCommand(object sender, CanExecuteRoutedEventArgs e) {
      e.CanExecute = true;
      e.Handled = true;
    }

    /// <summary>
    /// Anchors the sender's context menu under the button and opens it, so a left click acts like a
    /// dropdown.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e) {
      (sender as Button).ContextMenu.IsEnabled = true;
      (sender as Button).ContextMenu.PlacementTarget = (sender as Button);
      (sender as Button).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
      (sender as Button).ContextMenu.IsOpen = true;
    }

    public void showBalloon() {
      // Each call builds a new TrayBalloon, which slides in.
      TrayBalloon balloon = new TrayBalloon();
      tb.ShowCustomBalloon(balloon, System.Windows.Controls.Primitives.PopupAnimation.Slide, 5000);//显示托盘提示
    }

    private void StoreItem_Selected(object sender, RoutedEventArgs e) {

    }

    private void SetPersonInfo_Click(object sender, RoutedEventArgs e) {
    }

    private void close_Click(object sender, RoutedEventArgs e) {
    }
  }
}
