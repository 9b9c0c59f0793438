// Stand-in for Caliburn.Micro 1.x written for this project (only the members the client uses):
// IWindowManager and WindowManager, showing a view model's located view in a Window.
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Data;

    public interface IWindowManager
    {
        /// <summary>Shows the model's view modally; returns the window's DialogResult.</summary>
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);

        /// <summary>Shows the model's view in a window (not modal).</summary>
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    /// <summary>
    /// Locates and binds the view, wraps it in a Window when it is not one, applies the settings
    /// (each key names a Window property, e.g. "Owner"), binds Title to DisplayName, activates the
    /// model and deactivates (closes) it when the window closes.
    /// </summary>
    public class WindowManager : IWindowManager
    {
        class ShownWindowState
        {
            public bool Dialog;
            public bool Closed;
        }

        static readonly ConditionalWeakTable<object, ShownWindowState> states = new ConditionalWeakTable<object, ShownWindowState>(); // keyed by Window

        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, true, context, settings);
            return window.ShowDialog();
        }

        /// <summary>A model whose window is still open (maybe hidden) gets that window shown again.</summary>
        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var aware = rootModel as IViewAware;
            var open = aware != null ? OpenWindowOf(aware.GetView(context)) : null;
            if (open != null)
            {
                ApplySettings(open, settings);
                ScreenExtensions.TryActivate(rootModel);
                open.Show();
                return;
            }
            CreateWindow(rootModel, false, context, settings).Show();
        }

        static Window OpenWindowOf(object view)
        {
            var window = WindowOf(view);
            ShownWindowState state;
            return window != null && states.TryGetValue(window, out state) && !state.Closed && !state.Dialog ? window : null;
        }

        /// <summary>The window that is the view or that holds it as its content (not one that shows it deeper inside).</summary>
        internal static Window WindowOf(object view)
        {
            var window = view as Window;
            if (window != null || !(view is DependencyObject)) return window;
            window = Window.GetWindow((DependencyObject)view);
            return window != null && ReferenceEquals(window.Content, view) ? window : null;
        }

        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            if (rootModel == null) throw new ArgumentNullException("rootModel");
            var view = ViewLocator.LocateForModel(rootModel, null, context);
            ViewModelBinder.Bind(rootModel, view, context);

            var window = view as Window;
            if (window == null)
            {
                window = new Window
                {
                    Content = view,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    DataContext = rootModel
                };
            }
            states.Remove(window);
            states.Add(window, new ShownWindowState { Dialog = isDialog });

            if (rootModel is IHaveDisplayName
                && window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue
                && !BindingOperations.IsDataBound(window, Window.TitleProperty))
            {
                window.SetBinding(Window.TitleProperty, new Binding("DisplayName") { Source = rootModel, Mode = BindingMode.OneWay });
            }

            if (isDialog && window.Owner == null) window.Owner = InferOwner(window);
            ApplySettings(window, settings);

            ScreenExtensions.TryActivate(rootModel);
            window.Closed += (s, e) =>
            {
                ShownWindowState state;
                if (states.TryGetValue(window, out state)) state.Closed = true;
                ScreenExtensions.TryDeactivate(rootModel, true);
            };
            return window;
        }

        static Window InferOwner(Window window)
        {
            var app = Application.Current;
            if (app == null) return null;
            return app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && !ReferenceEquals(w, window) && w.IsVisible);
        }

        /// <summary>Sets the Window property named by each key (case-insensitive as a fallback).</summary>
        protected virtual void ApplySettings(Window window, IDictionary<string, object> settings)
        {
            if (settings == null) return;
            var type = window.GetType();
            foreach (var pair in settings)
            {
                var property = type.GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance)
                               ?? type.GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null || !property.CanWrite) continue;
                var value = Convert(pair.Value, property.PropertyType);
                if (property.Name == "Owner" && ReferenceEquals(value, window)) continue;
                try
                {
                    property.SetValue(window, value, null);
                }
                catch (TargetInvocationException e)
                {
                    // An owner that has not been shown yet cannot own; the window is shown without one.
                    if (property.Name != "Owner" || !(e.InnerException is InvalidOperationException)) throw;
                }
            }
        }

        internal static object Convert(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying.IsEnum) return Enum.Parse(underlying, value.ToString(), true);
            var converter = TypeDescriptor.GetConverter(underlying);
            if (converter.CanConvertFrom(value.GetType())) return converter.ConvertFrom(null, System.Globalization.CultureInfo.InvariantCulture, value);
            return System.Convert.ChangeType(value, underlying, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Closes a window: a dialog still without a DialogResult gets false, a closed (or closing) dialog
        /// is left alone, any other window is closed.
        /// </summary>
        internal static void CloseWindow(Window window)
        {
            ShownWindowState state;
            states.TryGetValue(window, out state);
            if (state != null && state.Closed) return;
            try
            {
                if (state != null && state.Dialog)
                {
                    if (window.DialogResult == null) window.DialogResult = false;
                }
                else
                {
                    window.Close();
                }
            }
            catch (InvalidOperationException)
            {
                // Already closing (nothing more to do), or not shown modally after all: close it.
                if (state != null && state.Dialog && !state.Closed)
                {
                    try { window.Close(); }
                    catch (InvalidOperationException) { }
                }
            }
        }
    }
}
