// Stand-in for Caliburn.Micro 1.x written for this project (only the members the client uses):
// PropertyChangedBase, BindableCollection<T>, Execute and ExtensionMethods.
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq.Expressions;
    using Expression = System.Linq.Expressions.Expression;
    using System.Runtime.CompilerServices;
    using System.Windows;

    /// <summary>INotifyPropertyChanged base whose notifications are raised on the UI thread.</summary>
    [Serializable]
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public virtual event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises PropertyChanged for every property.</summary>
        public virtual void Refresh()
        {
            NotifyOfPropertyChange(string.Empty);
        }

        public virtual void NotifyOfPropertyChange(string propertyName)
        {
            Execute.OnUIThread(() => OnPropertyChanged(new PropertyChangedEventArgs(propertyName)));
        }

        public virtual void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            NotifyOfPropertyChange(ExtensionMethods.GetMemberName(property));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, e);
        }
    }

    /// <summary>An ObservableCollection whose changes are made (and so announced) on the UI thread.</summary>
    [Serializable]
    public class BindableCollection<T> : ObservableCollection<T>
    {
        public BindableCollection() { }
        public BindableCollection(IEnumerable<T> collection) : base(collection) { }

        protected override void InsertItem(int index, T item) { Execute.OnUIThread(() => base.InsertItem(index, item)); }
        protected override void SetItem(int index, T item) { Execute.OnUIThread(() => base.SetItem(index, item)); }
        protected override void RemoveItem(int index) { Execute.OnUIThread(() => base.RemoveItem(index)); }
        protected override void MoveItem(int oldIndex, int newIndex) { Execute.OnUIThread(() => base.MoveItem(oldIndex, newIndex)); }
        protected override void ClearItems() { Execute.OnUIThread(() => base.ClearItems()); }
    }

    /// <summary>Runs work on the UI thread. Without WPF (e.g. under Mono) or without an Application it runs inline.</summary>
    public static class Execute
    {
        static bool wpfMissing;

        /// <summary>Runs the action on Application.Current's dispatcher (synchronously), or inline.</summary>
        public static void OnUIThread(this System.Action action)
        {
            object dispatcher = null;
            if (!wpfMissing)
            {
                try { dispatcher = ForeignDispatcher(); }
                catch (Exception e) when (e is System.IO.FileNotFoundException || e is TypeLoadException || e is System.IO.FileLoadException)
                {
                    wpfMissing = true;
                }
            }
            if (dispatcher == null) action();
            else InvokeOn(dispatcher, action);
        }

        // Kept apart so that the WPF assemblies are only needed when these run.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static object ForeignDispatcher()
        {
            var app = Application.Current;
            if (app == null) return null;
            var dispatcher = app.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess() || dispatcher.HasShutdownFinished) return null;
            return dispatcher;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void InvokeOn(object dispatcher, System.Action action)
        {
            Exception error = null;
            ((System.Windows.Threading.Dispatcher)dispatcher).Invoke(new System.Action(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
            }));
            if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    public static class ExtensionMethods
    {
        /// <summary>Runs the action for each element.</summary>
        public static void Apply<T>(this IEnumerable<T> enumerable, System.Action<T> action)
        {
            foreach (var item in enumerable) action(item);
        }

        /// <summary>The name of the member that a lambda such as <c>() => Name</c> reads.</summary>
        public static string GetMemberName(this LambdaExpression expression)
        {
            Expression body = expression.Body;
            var unary = body as UnaryExpression;
            if (unary != null) body = unary.Operand;
            var member = body as MemberExpression;
            if (member != null) return member.Member.Name;
            var call = body as MethodCallExpression;
            if (call != null) return call.Method.Name;
            throw new ArgumentException("The expression does not name a member: " + expression, "expression");
        }
    }
}
