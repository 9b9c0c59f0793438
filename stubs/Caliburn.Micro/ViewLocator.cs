// Stand-in for Caliburn.Micro 1.x written for this project (only the members the client uses):
// AssemblySource, ViewLocator (XViewModel -> XView) and the View.Model attached property.
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>The assemblies searched for views (and, by the bootstrapper, for MEF parts).</summary>
    public static class AssemblySource
    {
        public static readonly List<Assembly> Instance = new List<Assembly>();
    }

    /// <summary>Finds and creates the view of a view model: <c>N.ViewModels.XViewModel</c> → <c>N.Views.XView</c>.</summary>
    public static class ViewLocator
    {
        /// <summary>The view's full type name for a view model's full type name.</summary>
        public static Func<string, object, string> TransformName = (modelTypeName, context) =>
        {
            string name = modelTypeName.Replace(".ViewModels.", ".Views.");
            if (name.StartsWith("ViewModels.", StringComparison.Ordinal)) name = "Views." + name.Substring("ViewModels.".Length);
            if (name.EndsWith("Model", StringComparison.Ordinal)) name = name.Substring(0, name.Length - "Model".Length);
            var key = context as string;
            if (!string.IsNullOrEmpty(key))
            {
                if (name.EndsWith("View", StringComparison.Ordinal)) name = name.Substring(0, name.Length - "View".Length);
                name = name + "." + key;
            }
            return name;
        };

        public static Type LocateTypeForModelType(Type modelType, DependencyObject displayLocation, object context)
        {
            for (var type = modelType; type != null && type != typeof(object); type = type.BaseType)
            {
                string viewName = TransformName(type.FullName, context);
                var assemblies = new[] { type.Assembly, modelType.Assembly }.Concat(AssemblySource.Instance).Distinct();
                foreach (var assembly in assemblies)
                {
                    var viewType = assembly.GetType(viewName, false);
                    if (viewType != null && typeof(UIElement).IsAssignableFrom(viewType) && !viewType.IsAbstract) return viewType;
                }
            }
            return null;
        }

        public static UIElement LocateForModelType(Type modelType, DependencyObject displayLocation, object context)
        {
            var viewType = LocateTypeForModelType(modelType, displayLocation, context);
            if (viewType == null)
                return new TextBlock { Text = "Cannot find view for " + modelType.FullName + "." };
            return (UIElement)Activator.CreateInstance(viewType);
        }

        /// <summary>
        /// The model's view: the one already attached for the context when it is free to be shown again
        /// (not a Window, no parent), else a new one.
        /// </summary>
        public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            var aware = model as IViewAware;
            if (aware != null)
            {
                var cached = aware.GetView(context) as UIElement;
                if (cached != null && !(cached is Window)
                    && VisualTreeHelper.GetParent(cached) == null && LogicalTreeHelper.GetParent(cached) == null)
                    return cached;
            }
            return LocateForModelType(model.GetType(), displayLocation, context);
        }
    }

    /// <summary>
    /// <c>View.Model</c>: set on a ContentControl, shows the located and bound view of the model
    /// (strings, values and elements are shown as they are).
    /// </summary>
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d) { return d.GetValue(ModelProperty); }
        public static void SetModel(DependencyObject d, object value) { d.SetValue(ModelProperty, value); }

        static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { Show(d, e.NewValue); }

        static void Show(DependencyObject host, object model)
        {
            object content = model;
            if (model != null && !(model is string) && !(model is UIElement) && !model.GetType().IsValueType)
            {
                var view = ViewLocator.LocateForModel(model, host, null);
                ViewModelBinder.Bind(model, view, null);
                content = view;
            }
            var contentControl = host as ContentControl;
            if (contentControl != null)
            {
                contentControl.Content = content;
                return;
            }
            var presenter = host as ContentPresenter;
            if (presenter != null)
            {
                presenter.Content = content;
                return;
            }
            var border = host as Border;
            if (border != null) border.Child = content as UIElement;
        }
    }
}
