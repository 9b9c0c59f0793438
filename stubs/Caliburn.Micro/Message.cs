// Stand-in for Caliburn.Micro 1.x written for this project (only the members the client uses):
// the cal:Message.Attach attached property and the action invocation shared with the x:Name conventions.
[assembly: System.Windows.Markup.XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
[assembly: System.Windows.Markup.XmlnsPrefix("http://www.caliburnproject.org", "cal")]

namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using Expression = System.Linq.Expressions.Expression;
    using System.Reflection;
    using System.Runtime.ExceptionServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// <c>cal:Message.Attach="[Event E] = [Action m(args)]; ..."</c> or <c>"m(args)"</c> (the element's
    /// default event). The target is the nearest DataContext, from the element up, whose type has a public
    /// method m (static methods count). Arguments: <c>$dataContext</c>, <c>$source</c>, <c>$eventArgs</c>,
    /// a quoted string, the name of an element (its default property's value), or a literal.
    /// </summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        static readonly DependencyProperty HooksProperty = DependencyProperty.RegisterAttached(
            "Hooks", typeof(List<KeyValuePair<EventInfo, Delegate>>), typeof(Message), new PropertyMetadata(null));

        public static string GetAttach(DependencyObject d) { return (string)d.GetValue(AttachProperty); }
        public static void SetAttach(DependencyObject d, string value) { d.SetValue(AttachProperty, value); }

        static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var old = (List<KeyValuePair<EventInfo, Delegate>>)d.GetValue(HooksProperty);
            if (old != null)
                foreach (var hook in old) hook.Key.RemoveEventHandler(d, hook.Value);
            var hooks = new List<KeyValuePair<EventInfo, Delegate>>();
            foreach (var message in Parse(e.NewValue as string))
            {
                hooks.Add(AttachTrigger(d, message.Event ?? DefaultEventOf(d), (source, args) => Fire(message, source, args)));
            }
            d.SetValue(HooksProperty, hooks);
        }

        class Parsed
        {
            public string Event, Method;
            public string[] Args;
        }

        static IEnumerable<Parsed> Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) yield break;
            foreach (var raw in SplitOutside(text, ';'))
            {
                string part = raw.Trim();
                if (part.Length == 0) continue;
                string eventName = null, action = part;
                var full = Regex.Match(part, @"^\[\s*Event\s+(\w+)\s*\]\s*=\s*\[\s*Action\s+(.+)\]$", RegexOptions.Singleline);
                var actionOnly = Regex.Match(part, @"^\[\s*Action\s+(.+)\]$", RegexOptions.Singleline);
                if (full.Success)
                {
                    eventName = full.Groups[1].Value;
                    action = full.Groups[2].Value.Trim();
                }
                else if (actionOnly.Success)
                {
                    action = actionOnly.Groups[1].Value.Trim();
                }
                int open = action.IndexOf('(');
                var parsed = new Parsed { Event = eventName, Method = action, Args = new string[0] };
                if (open >= 0)
                {
                    parsed.Method = action.Substring(0, open).Trim();
                    int close = action.LastIndexOf(')');
                    string inner = close > open ? action.Substring(open + 1, close - open - 1) : action.Substring(open + 1);
                    parsed.Args = inner.Trim().Length == 0 ? new string[0] : SplitOutside(inner, ',').Select(a => a.Trim()).ToArray();
                }
                yield return parsed;
            }
        }

        static List<string> SplitOutside(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            char quote = '\0';
            int depth = 0;
            foreach (char c in text)
            {
                if (quote != '\0') { if (c == quote) quote = '\0'; }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '(' || c == '[') depth++;
                else if (c == ')' || c == ']') depth--;
                else if (c == separator && depth <= 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            parts.Add(current.ToString());
            return parts;
        }

        /// <summary>The event that a bare action or an x:Name method convention uses.</summary>
        public static string DefaultEventOf(DependencyObject element)
        {
            if (element is ButtonBase || element is MenuItem || element is Hyperlink) return "Click";
            if (element is TextBox) return "TextChanged";
            if (element is PasswordBox) return "PasswordChanged";
            if (element is Selector) return "SelectionChanged";
            return "MouseLeftButtonUp";
        }

        /// <summary>Subscribes the callback (sender, event args) to the element's event of that name.</summary>
        public static KeyValuePair<EventInfo, Delegate> AttachTrigger(DependencyObject element, string eventName, Action<object, object> callback)
        {
            var eventInfo = element.GetType().GetEvent(eventName, BindingFlags.Public | BindingFlags.Instance);
            if (eventInfo == null)
                throw new InvalidOperationException("Event '" + eventName + "' not found on " + element.GetType().FullName + ".");
            var invoke = eventInfo.EventHandlerType.GetMethod("Invoke");
            var parameters = invoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var sender = parameters.Length > 0 ? (Expression)Expression.Convert(parameters[0], typeof(object)) : Expression.Constant(element, typeof(object));
            var args = parameters.Length > 1 ? (Expression)Expression.Convert(parameters[1], typeof(object)) : Expression.Constant(null);
            var body = Expression.Invoke(Expression.Constant(callback), sender, args);
            var handler = Expression.Lambda(eventInfo.EventHandlerType, body, parameters).Compile();
            eventInfo.AddEventHandler(element, handler);
            return new KeyValuePair<EventInfo, Delegate>(eventInfo, handler);
        }

        static void Fire(Parsed message, object sender, object eventArgs)
        {
            var source = sender as DependencyObject;
            MethodInfo method;
            object target = FindTarget(source, message.Method, message.Args.Length, out method);
            if (method == null)
                throw new InvalidOperationException("No target found for method " + message.Method + ".");
            // Unlike Caliburn.Micro, no Can-prefixed guard method or property is checked before
            // the call. The method's return value is also dropped, so a returned IResult or
            // IEnumerable<IResult> is not run as a coroutine the way the library would run it.
            Invoke(target, method, source, eventArgs, message.Args, false);
        }

        static object FindTarget(DependencyObject element, string name, int argCount, out MethodInfo method)
        {
            var seen = new HashSet<object>();
            for (var node = element; node != null; node = ParentOf(node))
            {
                var context = DataContextOf(node);
                if (context == null || !seen.Add(context)) continue;
                method = FindMethod(context.GetType(), name, argCount);
                if (method != null) return method.IsStatic ? null : context;
            }
            method = null;
            return null;
        }

        static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var candidates = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(m => m.Name == name && !m.IsSpecialName && !m.IsGenericMethodDefinition).ToList();
            return candidates.FirstOrDefault(m => m.GetParameters().Length == argCount)
                   ?? candidates.FirstOrDefault(m => m.GetParameters().Count(p => !p.IsOptional) <= argCount)
                   ?? candidates.FirstOrDefault();
        }

        static object DataContextOf(DependencyObject node)
        {
            var fe = node as FrameworkElement;
            if (fe != null) return fe.DataContext;
            var fce = node as FrameworkContentElement;
            return fce != null ? fce.DataContext : null;
        }

        static DependencyObject ParentOf(DependencyObject node)
        {
            var menu = node as ContextMenu;
            if (menu != null && menu.PlacementTarget != null) return menu.PlacementTarget;
            var popup = node as Popup;
            if (popup != null && popup.PlacementTarget != null) return popup.PlacementTarget;
            DependencyObject parent = null;
            if (node is Visual || node is Visual3D) parent = VisualTreeHelper.GetParent(node);
            return parent ?? LogicalTreeHelper.GetParent(node);
        }

        static DependencyObject FindElement(DependencyObject source, string name)
        {
            for (var node = source; node != null; node = ParentOf(node))
            {
                object found = null;
                var fe = node as FrameworkElement;
                if (fe != null) found = fe.FindName(name);
                var fce = node as FrameworkContentElement;
                if (fce != null) found = fce.FindName(name);
                if (found is DependencyObject) return (DependencyObject)found;
            }
            return null;
        }

        /// <summary>The value an element stands for as an argument.</summary>
        static object DefaultValueOf(DependencyObject element)
        {
            if (element is TextBox) return ((TextBox)element).Text;
            if (element is PasswordBox) return ((PasswordBox)element).Password;
            if (element is ToggleButton) return ((ToggleButton)element).IsChecked;
            if (element is Selector) return ((Selector)element).SelectedItem;
            if (element is RangeBase) return ((RangeBase)element).Value;
            if (element is TextBlock) return ((TextBlock)element).Text;
            if (element is ContentControl) return ((ContentControl)element).Content;
            return DataContextOf(element);
        }

        static object Evaluate(string arg, DependencyObject source, object eventArgs)
        {
            string text = arg.Trim();
            // Caliburn.Micro also resolves $view and $executionContext. Here they match no case
            // and no element name, so they are passed on as their literal text.
            switch (text.ToLowerInvariant())
            {
                case "$datacontext": return DataContextOf(source);
                case "$source": return source;
                case "$eventargs": return eventArgs;
                case "null": return null;
            }
            if (text.Length >= 2 && (text[0] == '\'' || text[0] == '"') && text[text.Length - 1] == text[0])
                return text.Substring(1, text.Length - 2);
            if (source != null && Regex.IsMatch(text, @"^[A-Za-z_]\w*$"))
            {
                var element = FindElement(source, text);
                if (element != null) return DefaultValueOf(element);
            }
            return text;
        }

        static object ConventionValue(ParameterInfo parameter, DependencyObject source, object eventArgs)
        {
            var element = source != null ? FindElement(source, parameter.Name) : null;
            if (element != null) return DefaultValueOf(element);
            if (parameter.Name == "sender" && source != null && parameter.ParameterType.IsInstanceOfType(source)) return source;
            if (eventArgs != null && parameter.ParameterType.IsInstanceOfType(eventArgs)) return eventArgs;
            if (source != null && parameter.ParameterType.IsInstanceOfType(source)) return source;
            return parameter.IsOptional ? parameter.DefaultValue : null;
        }

        /// <summary>
        /// Calls the method (null target for a static one) with the arguments evaluated for the source
        /// element; with <paramref name="byConvention"/> each parameter is looked up by its name.
        /// </summary>
        public static object Invoke(object target, MethodInfo method, DependencyObject source, object eventArgs, string[] args, bool byConvention)
        {
            var parameters = method.GetParameters();
            var values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                object raw;
                if (byConvention) raw = ConventionValue(parameters[i], source, eventArgs);
                else if (i < args.Length) raw = Evaluate(args[i], source, eventArgs);
                else raw = parameters[i].IsOptional ? parameters[i].DefaultValue : null;
                values[i] = WindowManager.Convert(raw, parameters[i].ParameterType);
            }
            try
            {
                return method.Invoke(method.IsStatic ? null : target, values);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
