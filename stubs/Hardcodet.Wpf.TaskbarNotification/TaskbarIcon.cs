// Stand-in for Hardcodet's TaskbarIcon (WPF NotifyIcon), written for this project: there is no
// tray icon; ShowCustomBalloon shows the balloon in a Popup at the bottom right of the work area
// until the timeout ends.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement
    {
        private Popup _popup;
        private DispatcherTimer _timer;

        /// <summary>Shows the balloon; a null timeout keeps it open until CloseBalloon.</summary>
        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            if (balloon == null) throw new ArgumentNullException("balloon");
            CloseBalloon();

            // A balloon that still sits in an earlier popup is taken out of it first.
            var oldParent = LogicalTreeHelper.GetParent(balloon) as Popup;
            if (oldParent != null) oldParent.Child = null;

            balloon.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Rect area = SystemParameters.WorkArea;
            _popup = new Popup
            {
                Child = balloon,
                AllowsTransparency = true,
                PopupAnimation = animation,
                StaysOpen = true,
                Placement = PlacementMode.AbsolutePoint,
                HorizontalOffset = Math.Max(area.Left, area.Right - balloon.DesiredSize.Width - 1),
                VerticalOffset = Math.Max(area.Top, area.Bottom - balloon.DesiredSize.Height - 1),
            };
            _popup.IsOpen = true;

            if (timeout.HasValue)
            {
                _timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher)
                {
                    Interval = TimeSpan.FromMilliseconds(Math.Max(0, timeout.Value)),
                };
                _timer.Tick += (s, e) => CloseBalloon();
                _timer.Start();
            }
        }

        public void CloseBalloon()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            if (_popup != null)
            {
                _popup.IsOpen = false;
                _popup.Child = null;
                _popup = null;
            }
        }
    }
}
