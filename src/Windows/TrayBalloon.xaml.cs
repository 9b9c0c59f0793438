/*
 * Code-behind for a user control that only loads its XAML layout and holds no logic of its own.
 */
using System.Windows;
using System.Timers;
using System.Windows.Controls;
using System.Security.Cryptography;

namespace seldanix.Windows {
  /// <summary>
  /// TrayBalloon.xaml 的交互逻辑
  /// </summary>
  public partial class TrayBalloon : UserControl {
    public TrayBalloon()
    {
      InitializeComponent();
    }
  }
}
