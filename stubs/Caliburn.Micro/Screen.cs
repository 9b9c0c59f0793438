// Stand-in for Caliburn.Micro 1.x written for this project (only the members the client uses):
// the screen life cycle (activation, attached views, closing) and the one-active collection conductor.
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;

    /// <summary>
    /// Imitates the part of the Caliburn.Micro screen life cycle and conductors that the client
    /// uses: Screen tracks activation and attached views, and the conductors activate, deactivate
    /// and close their items, so its behaviour proves nothing about the real library.
    /// </summary>
    public interface IHaveDisplayName
    {
        string DisplayName { get; set; }
    }

    public interface IActivate
    {
        bool IsActive { get; }
        void Activate();
    }

    public interface IDeactivate
    {
        void Deactivate(bool close);
    }

    public interface IViewAware
    {
        /// <summary>Called by the ViewModelBinder when a view is bound to this model.</summary>
        void AttachView(object view, object context = null);
        object GetView(object context = null);
    }

    public interface IClose
    {
        void TryClose();
    }

    public interface IChild
    {
        object Parent { get; set; }
    }

    public interface IConductor
    {
        void ActivateItem(object item);
        void DeactivateItem(object item, bool close);
    }

    /// <summary>A view model with a display name, activation, attached views and closing.</summary>
    public class Screen : PropertyChangedBase, IHaveDisplayName, IActivate, IDeactivate, IViewAware, IClose, IChild
    {
        static readonly object DefaultContext = new object();
        readonly Dictionary<object, object> views = new Dictionary<object, object>();
        /// <summary>
        /// DisplayName starts as null in this stub, unlike Caliburn.Micro's Screen, whose
        /// constructor sets it to the type's full name.
        /// </summary>
        string displayName;
        bool isActive;
        bool isInitialized;
        object parent;

        public virtual string DisplayName
        {
            get { return displayName; }
            set { displayName = value; NotifyOfPropertyChange("DisplayName"); }
        }

        public bool IsActive
        {
            get { return isActive; }
            private set { isActive = value; NotifyOfPropertyChange("IsActive"); }
        }

        public virtual object Parent
        {
            get { return parent; }
            set { parent = value; NotifyOfPropertyChange("Parent"); }
        }

        void IActivate.Activate()
        {
            if (IsActive) return;
            if (!isInitialized)
            {
                isInitialized = true;
                OnInitialize();
            }
            IsActive = true;
            OnActivate();
        }

        /// <summary>
        /// On close this stub calls OnDeactivate even for a screen that was never activated, and it
        /// keeps its attached views; Caliburn.Micro's Screen closes only an initialized screen and
        /// clears its views when it closes.
        /// </summary>
        void IDeactivate.Deactivate(bool close)
        {
            if (!IsActive && !close) return;
            bool wasActive = IsActive;
            IsActive = false;
            if (wasActive || close) OnDeactivate(close);
        }

        /// <summary>Called once, before the first activation.</summary>
        protected virtual void OnInitialize() { }
        protected virtual void OnActivate() { }
        protected virtual void OnDeactivate(bool close) { }

        /// <summary>Called after a view has been attached to this model.</summary>
        protected virtual void OnViewAttached(object view, object context) { }

        /// <summary>Called when an attached view has loaded (once per view).</summary>
        protected virtual void OnViewLoaded(object view) { }

        public virtual void AttachView(object view, object context = null)
        {
            object previous;
            lock (views)
            {
                views.TryGetValue(context ?? DefaultContext, out previous);
                views[context ?? DefaultContext] = view;
            }
            if (ReferenceEquals(previous, view)) return; // a reused view: OnViewLoaded ran for it already
            OnViewAttached(view, context);
            HookLoaded(view);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void HookLoaded(object view)
        {
            var element = view as FrameworkElement;
            if (element == null) return;
            if (element.IsLoaded)
            {
                OnViewLoaded(view);
                return;
            }
            RoutedEventHandler handler = null;
            handler = (s, e) =>
            {
                element.Loaded -= handler;
                OnViewLoaded(view);
            };
            element.Loaded += handler;
        }

        /// <summary>The view attached for the context (null: the default one), or null.</summary>
        public virtual object GetView(object context = null)
        {
            object view;
            lock (views) views.TryGetValue(context ?? DefaultContext, out view);
            return view;
        }

        /// <summary>
        /// Closes the window that shows this screen (a dialog gets DialogResult = false unless it has one);
        /// a screen shown inside a conductor is closed by its conductor.
        /// </summary>
        public virtual void TryClose()
        {
            Execute.OnUIThread(() =>
            {
                var conductor = Parent as IConductor;
                if (conductor != null)
                {
                    // This stub closes the screen through its conductor without asking whether it
                    // may close, unlike Caliburn.Micro, whose conductor first checks the item's
                    // CanClose.
                    conductor.DeactivateItem(this, true);
                    return;
                }
                List<object> attached;
                lock (views) attached = views.Values.ToList();
                foreach (var view in attached)
                    if (CloseWindowOf(view)) return;
                ((IDeactivate)this).Deactivate(true);
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool CloseWindowOf(object view)
        {
            var window = WindowManager.WindowOf(view);
            if (window == null) return false;
            WindowManager.CloseWindow(window);
            return true;
        }
    }

    public static class ScreenExtensions
    {
        public static void TryActivate(object potentialActivatable)
        {
            var activate = potentialActivatable as IActivate;
            if (activate != null) activate.Activate();
        }

        public static void TryDeactivate(object potentialDeactivatable, bool close)
        {
            var deactivate = potentialDeactivatable as IDeactivate;
            if (deactivate != null) deactivate.Deactivate(close);
        }
    }

    /// <summary>Common part of the conductors: an active item with change notification.</summary>
    public abstract class ConductorBaseWithActiveItem<T> : Screen, IConductor where T : class
    {
        T activeItem;

        public T ActiveItem
        {
            get { return activeItem; }
            set { ActivateItem(value); }
        }

        public abstract void ActivateItem(T item);
        public abstract void DeactivateItem(T item, bool close);

        void IConductor.ActivateItem(object item) { ActivateItem((T)item); }
        void IConductor.DeactivateItem(object item, bool close) { DeactivateItem((T)item, close); }

        /// <summary>Deactivates the old item, makes the new one active (and activates it when this is active).</summary>
        protected virtual void ChangeActiveItem(T newItem, bool closePrevious)
        {
            if (activeItem != null) ScreenExtensions.TryDeactivate(activeItem, closePrevious);
            var child = newItem as IChild;
            if (child != null) child.Parent = this;
            activeItem = newItem;
            NotifyOfPropertyChange("ActiveItem");
            if (newItem != null && IsActive) ScreenExtensions.TryActivate(newItem);
        }

        protected override void OnActivate()
        {
            ScreenExtensions.TryActivate(activeItem);
        }
    }

    /// <summary>A conductor with a single item; the previous item is closed when another is activated.</summary>
    public class Conductor<T> : ConductorBaseWithActiveItem<T> where T : class
    {
        public override void ActivateItem(T item)
        {
            if (item != null && ReferenceEquals(item, ActiveItem))
            {
                if (IsActive) ScreenExtensions.TryActivate(item);
                return;
            }
            ChangeActiveItem(item, true);
        }

        public override void DeactivateItem(T item, bool close)
        {
            if (item == null || !ReferenceEquals(item, ActiveItem)) return;
            if (close) ChangeActiveItem(null, true);
            else ScreenExtensions.TryDeactivate(item, false);
        }

        protected override void OnDeactivate(bool close)
        {
            ScreenExtensions.TryDeactivate(ActiveItem, close);
        }

        public class Collection
        {
            /// <summary>Holds many items, one of them active; activating another deactivates (keeps) the previous.</summary>
            public class OneActive : ConductorBaseWithActiveItem<T>
            {
                readonly BindableCollection<T> items = new BindableCollection<T>();

                public BindableCollection<T> Items
                {
                    get { return items; }
                }

                public override void ActivateItem(T item)
                {
                    if (item != null && ReferenceEquals(item, ActiveItem))
                    {
                        if (IsActive) ScreenExtensions.TryActivate(item);
                        return;
                    }
                    if (item != null && !items.Contains(item)) items.Add(item);
                    ChangeActiveItem(item, false);
                }

                public override void DeactivateItem(T item, bool close)
                {
                    if (item == null) return;
                    if (!close)
                    {
                        ScreenExtensions.TryDeactivate(item, false);
                        return;
                    }
                    if (ReferenceEquals(item, ActiveItem))
                    {
                        int index = items.IndexOf(item);
                        T next = items.Where(i => !ReferenceEquals(i, item)).Skip(Math.Max(0, index - 1)).FirstOrDefault()
                                 ?? items.FirstOrDefault(i => !ReferenceEquals(i, item));
                        ChangeActiveItem(next, true);
                    }
                    else
                    {
                        ScreenExtensions.TryDeactivate(item, true);
                    }
                    items.Remove(item);
                    var child = item as IChild;
                    if (child != null && ReferenceEquals(child.Parent, this)) child.Parent = null;
                }

                protected override void OnDeactivate(bool close)
                {
                    if (!close)
                    {
                        ScreenExtensions.TryDeactivate(ActiveItem, false);
                        return;
                    }
                    foreach (var item in items.ToList()) ScreenExtensions.TryDeactivate(item, true);
                    items.Clear();
                }
            }
        }
    }
}
