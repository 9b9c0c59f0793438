// Stand-in for Caliburn.Micro 1.x written for this project (only the members the client uses):
// ViewModelBinder, which sets the DataContext and applies the x:Name conventions.
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;

    /// <summary>
    /// Binds a view to its model: DataContext, then for each named element of the view whose name is a
    /// public method of the model (the element's default event calls it, <c>Can&lt;Name&gt;</c> guards
    /// IsEnabled) or a public property (bound to the element's default property), unless the XAML already
    /// set that element property. Then the view is attached to the model (IViewAware).
    /// </summary>
    public static class ViewModelBinder
    {
        /// <summary>
        /// Sets a view's DataContext, applies the naming conventions once for each element and
        /// model pair, and then attaches the view to a model that implements IViewAware.
        /// </summary>
        static readonly DependencyProperty BoundModelProperty = DependencyProperty.RegisterAttached(
            "BoundModel", typeof(object), typeof(ViewModelBinder), new PropertyMetadata(null));

        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            var element = view as FrameworkElement;
            if (element != null)
            {
                element.DataContext = viewModel;
                if (!ReferenceEquals(element.GetValue(BoundModelProperty), viewModel))
                {
                    element.SetValue(BoundModelProperty, viewModel);
                    ApplyConventions(viewModel, element);
                }
            }
            var aware = viewModel as IViewAware;
            if (aware != null) aware.AttachView(view, context);
        }

        /// <summary>The named elements of the view: its name scope, or its logical tree when it has none.</summary>
        public static IEnumerable<FrameworkElement> NamedElements(FrameworkElement root)
        {
            var scope = NameScope.GetNameScope(root) as IEnumerable<KeyValuePair<string, object>>;
            if (scope != null) return scope.Select(p => p.Value).OfType<FrameworkElement>().ToList();
            var found = new List<FrameworkElement>();
            Walk(root, root, found);
            return found;
        }

        static void Walk(DependencyObject node, FrameworkElement root, List<FrameworkElement> found)
        {
            var fe = node as FrameworkElement;
            if (fe != null && !string.IsNullOrEmpty(fe.Name)) found.Add(fe);
            if (!ReferenceEquals(node, root) && NameScope.GetNameScope(node) != null) return;
            foreach (var child in LogicalTreeHelper.GetChildren(node).OfType<DependencyObject>()) Walk(child, root, found);
        }

        static void ApplyConventions(object viewModel, FrameworkElement view)
        {
            if (viewModel == null) return;
            var type = viewModel.GetType();
            foreach (var element in NamedElements(view))
            {
                string name = element.Name;
                var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name == name && !m.IsSpecialName && !m.IsGenericMethodDefinition);
                var property = FindProperty(type, name);
                // In this stub a same-named property wins over a method on any element that is not
                // a button or a menu item, unlike Caliburn.Micro, which binds matching methods
                // first and binds properties only to the elements that are left over.
                if (method != null && (property == null || element is ButtonBase || element is MenuItem))
                    AttachMethod(viewModel, element, method);
                else if (property != null)
                    BindProperty(viewModel, element, property);
            }
        }

        internal static PropertyInfo FindProperty(Type type, string name)
        {
            // The most derived one, when a property is hidden with 'new'.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name == name && p.GetIndexParameters().Length == 0)
                .OrderByDescending(p => Depth(p.DeclaringType)).FirstOrDefault();
        }

        static int Depth(Type t)
        {
            int depth = 0;
            for (; t != null; t = t.BaseType) depth++;
            return depth;
        }

        static bool IsSet(DependencyObject element, DependencyProperty property)
        {
            return BindingOperations.IsDataBound(element, property)
                   || element.ReadLocalValue(property) != DependencyProperty.UnsetValue;
        }

        static void SetBinding(FrameworkElement element, DependencyProperty target, object source, PropertyInfo property,
                               bool twoWay, IValueConverter converter = null)
        {
            if (IsSet(element, target)) return;
            var setter = property.GetSetMethod();
            var binding = new Binding(property.Name)
            {
                Source = source,
                Mode = twoWay && setter != null ? BindingMode.TwoWay : BindingMode.OneWay,
                Converter = converter
            };
            if (binding.Mode == BindingMode.TwoWay) binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            element.SetBinding(target, binding);
        }

        static void AttachMethod(object viewModel, FrameworkElement element, MethodInfo method)
        {
            var guard = FindProperty(viewModel.GetType(), "Can" + method.Name);
            if (guard != null && (guard.PropertyType == typeof(bool) || guard.PropertyType == typeof(bool?)))
                SetBinding(element, UIElement.IsEnabledProperty, viewModel, guard, false);

            var args = method.GetParameters().Select(p => p.Name).ToArray();
            Message.AttachTrigger(element, Message.DefaultEventOf(element), (source, eventArgs) =>
                Message.Invoke(viewModel, method, element, eventArgs, args, true));
        }

        static bool IsModelType(Type type)
        {
            return !type.IsValueType && type != typeof(string) && !typeof(DependencyObject).IsAssignableFrom(type)
                   && !typeof(System.Collections.IEnumerable).IsAssignableFrom(type);
        }

        static void BindProperty(object viewModel, FrameworkElement element, PropertyInfo property)
        {
            var type = property.PropertyType;
            bool isBool = type == typeof(bool) || type == typeof(bool?);

            if (element is PasswordBox) return;
            if (element is TextBox)
            {
                SetBinding(element, TextBox.TextProperty, viewModel, property, true);
                return;
            }
            if (element is TextBlock)
            {
                SetBinding(element, TextBlock.TextProperty, viewModel, property, false);
                return;
            }
            if (element is ToggleButton && isBool)
            {
                SetBinding(element, ToggleButton.IsCheckedProperty, viewModel, property, true);
                return;
            }
            if (element is Image)
            {
                SetBinding(element, Image.SourceProperty, viewModel, property, false);
                return;
            }
            if (element is RangeBase)
            {
                SetBinding(element, RangeBase.ValueProperty, viewModel, property, !(element is ProgressBar));
                return;
            }
            var itemsControl = element as ItemsControl;
            if (itemsControl != null && type != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(type))
            {
                if (itemsControl.Items.Count == 0)
                    SetBinding(element, ItemsControl.ItemsSourceProperty, viewModel, property, false);
                if (element is Selector)
                {
                    // Only the Selected and Active names are tried here, unlike Caliburn.Micro,
                    // which also tries Current with the singular name.
                    var selected = FindProperty(viewModel.GetType(), "Selected" + Singular(property.Name))
                                   ?? FindProperty(viewModel.GetType(), "Active" + Singular(property.Name));
                    if (selected != null) SetBinding(element, Selector.SelectedItemProperty, viewModel, selected, true);
                }
                return;
            }
            var contentControl = element as ContentControl;
            if (contentControl != null && !isBool)
            {
                if (IsSet(element, ContentControl.ContentProperty)) return;
                if (IsModelType(type) && !(element is ButtonBase))
                    SetBinding(element, View.ModelProperty, viewModel, property, false);
                else
                    SetBinding(element, ContentControl.ContentProperty, viewModel, property, false);
                return;
            }
            if (isBool) SetBinding(element, UIElement.VisibilityProperty, viewModel, property, false, new BooleanToVisibilityConverter());
        }

        static string Singular(string name)
        {
            if (name.EndsWith("ies", StringComparison.Ordinal)) return name.Substring(0, name.Length - 3) + "y";
            if (name.EndsWith("List", StringComparison.Ordinal)) return name.Substring(0, name.Length - 4);
            if (name.EndsWith("s", StringComparison.Ordinal)) return name.Substring(0, name.Length - 1);
            return name;
        }
    }
}
