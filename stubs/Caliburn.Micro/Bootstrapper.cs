// Stand-in for Caliburn.Micro 1.x written for this project (only the members the client uses):
// a MEF bootstrapper that fills IoC and shows the root view model's view when the application starts.
namespace Caliburn.Micro
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.ComponentModel.Composition.Primitives;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Created from the App (constructor or Startup): builds a MEF container over AssemblySource
    /// (the entry assembly and the root model's assembly) with a shared IWindowManager and
    /// IEventAggregator, points IoC at it at once, and on Application.Startup shows the root view model
    /// (resolved as TRootModel) with the window manager.
    /// </summary>
    public class Bootstrapper<TRootModel>
    {
        bool started;

        public CompositionContainer Container { get; private set; }

        public Bootstrapper()
        {
            Start();
        }

        void Start()
        {
            foreach (var assembly in SelectAssemblies())
                if (assembly != null && !AssemblySource.Instance.Contains(assembly)) AssemblySource.Instance.Add(assembly);

            Configure();
            IoC.GetInstance = GetInstance;
            HookApplication();
        }

        void HookApplication()
        {
            var app = Application.Current;
            if (app == null) return;
            // The root view is shown once every Startup handler (the App's own too) has run.
            app.Startup += (s, e) => app.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() => StartOnce(s, e)));
            // When created after Startup was raised (the app is already running), start from the dispatcher.
            app.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new System.Action(() => StartOnce(app, null)));
        }

        void StartOnce(object sender, EventArgs e)
        {
            if (started) return;
            started = true;
            OnStartup(sender, e);
        }

        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { Assembly.GetEntryAssembly(), typeof(TRootModel).Assembly }.Where(a => a != null).Distinct();
        }

        /// <summary>The MEF container: catalogs of AssemblySource, plus the window manager, the event aggregator and itself.</summary>
        protected virtual void Configure()
        {
            var catalog = new AggregateCatalog(AssemblySource.Instance.Select(CatalogOf));
            Container = new CompositionContainer(catalog);
            var batch = new CompositionBatch();
            batch.AddExportedValue<IWindowManager>(new WindowManager());
            batch.AddExportedValue<IEventAggregator>(new EventAggregator());
            batch.AddExportedValue(Container);
            Container.Compose(batch);
        }

        /// <summary>An AssemblyCatalog; the loadable types only when some of the assembly's types cannot load.</summary>
        static ComposablePartCatalog CatalogOf(Assembly assembly)
        {
            try
            {
                assembly.GetTypes();
                return new AssemblyCatalog(assembly);
            }
            catch (ReflectionTypeLoadException e)
            {
                return new TypeCatalog(e.Types.Where(t => t != null));
            }
        }

        /// <summary>The first export of the key (or of the type's contract name); throws when there is none.</summary>
        protected virtual object GetInstance(Type service, string key)
        {
            string contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(service) : key;
            var exports = Container.GetExportedValues<object>(contract).ToList();
            if (exports.Count > 0) return exports[0];
            throw new Exception(string.Format("Could not locate any instances of contract {0}.", contract));
        }

        /// <summary>
        /// Shows the root view model. <paramref name="e"/> is the StartupEventArgs, or null when started after
        /// Startup.
        /// </summary>
        protected virtual void OnStartup(object sender, EventArgs e)
        {
            DisplayRootView();
        }

        protected virtual void DisplayRootView()
        {
            var root = IoC.GetInstance(typeof(TRootModel), null);
            IoC.Get<IWindowManager>().ShowWindow(root);
        }
    }
}
