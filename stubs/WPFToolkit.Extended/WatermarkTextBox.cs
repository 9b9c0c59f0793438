// Stand-in for the Extended WPF Toolkit's WatermarkTextBox, written for this project: a TextBox
// whose Watermark is drawn in grey over it (through an adorner) while its Text is empty.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Microsoft.Windows.Controls
{
    /// <summary>
    /// Draws the Watermark in grey through an adorner added on Loaded, redrawn when the text, focus
    /// or Watermark changes, and hidden while the box has text or focus. Any Watermark object is
    /// drawn as its ToString() text, where the toolkit's control presents it as content through a
    /// template.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            "Watermark", typeof(object), typeof(WatermarkTextBox),
            new FrameworkPropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).Refresh()));

        private WatermarkAdorner _adorner;

        public WatermarkTextBox()
        {
            Loaded += (s, e) =>
            {
                var layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null && _adorner == null)
                {
                    _adorner = new WatermarkAdorner(this);
                    layer.Add(_adorner);
                }
            };
            Unloaded += (s, e) =>
            {
                var layer = AdornerLayer.GetAdornerLayer(this);
                if (layer != null && _adorner != null) layer.Remove(_adorner);
                _adorner = null;
            };
        }

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            Refresh();
        }

        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            Refresh();
        }

        protected override void OnLostKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Refresh();
        }

        private void Refresh()
        {
            if (_adorner != null) _adorner.InvalidateVisual();
        }

        private sealed class WatermarkAdorner : Adorner
        {
            private readonly WatermarkTextBox _box;

            public WatermarkAdorner(WatermarkTextBox box) : base(box)
            {
                _box = box;
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext dc)
            {
                if (_box.Watermark == null || !string.IsNullOrEmpty(_box.Text) || _box.IsKeyboardFocused) return;
                var text = new FormattedText(_box.Watermark.ToString(), CultureInfo.CurrentUICulture,
                    _box.FlowDirection, new Typeface(_box.FontFamily, _box.FontStyle, _box.FontWeight, _box.FontStretch),
                    _box.FontSize, Brushes.Gray, VisualTreeHelper.GetDpi(_box).PixelsPerDip);
                var pad = _box.Padding;
                var border = _box.BorderThickness;
                dc.DrawText(text, new Point(border.Left + pad.Left + 2, border.Top + pad.Top + 1));
            }
        }
    }
}
