// Stand-in for the imaging host program: loads the module assemblies and runs their three steps
// in one Autofac container shared by all modules, on its UI thread, under its application and main
// window, until it quits.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Autofac;
using Autofac.Builder;
using Evvovik.Api.Common.V1;
using Evvovik.Api.Common.V1.CoreServices;
using Evvovik.Api.Common.V1.Settings;
using Evvovik.Api.Common.V2.RemoteControl;

namespace Evvovik.ImagingHost
{
    public class ModuleHost
    {
        private readonly ContainerBuilder _builder = new ContainerBuilder();
        private readonly List<object> _modules = new List<object>();
        private readonly List<string> _moduleFolders = new List<string>();
        private readonly ILogger _logger;
        private readonly DispatcherFrame _frame = new DispatcherFrame();
        private Dispatcher _dispatcher;
        private IContainer _container;

        public ModuleHost()
        {
            LoggerFactory = new ConsoleLoggerFactory();
            _logger = ((ILoggerFactory)LoggerFactory).GetLogger("Host");
            Settings = new MemorySettings(LoggerFactory);
            RemoteController = new RecordingRemoteController(LoggerFactory);
            LegacyRemoteEvents = new LegacyRemoteEventSource();
            Shell = new ImagingShell(LoggerFactory);
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromModuleFolders;

            _builder.RegisterInstance(LoggerFactory).As<ILoggerFactory>().As<Api.Common.V2.CoreServices.ILoggerFactory>();
            _builder.RegisterInstance(Settings).As<ISettingsRegistrar>().As<ISettingsGateway>();
            _builder.RegisterInstance(RemoteController).As<IRemoteController>();
            _builder.RegisterInstance(LegacyRemoteEvents).As<ILegacyRemoteEventSource>();
            _builder.RegisterInstance(Shell).As<Api.Common.V2.Shell.IViewService>().As<Api.Common.V2.Shell.IUserInputController>()
                    .As<Api.Common.V2.DomainModel.IApplicationState>().As<Api.Common.V2.MediaSession.IMediaSessionGateway>()
                    .As<Api.Common.V2.Acquisition.IRasterImageImporter>();
        }

        public ConsoleLoggerFactory LoggerFactory { get; private set; }

        public MemorySettings Settings { get; private set; }

        public RecordingRemoteController RemoteController { get; private set; }

        public LegacyRemoteEventSource LegacyRemoteEvents { get; private set; }

        public ImagingShell Shell { get; private set; }

        /// <summary>
        /// The module objects, in the order they were added.
        /// </summary>
        public IList<object> Modules
        {
            get { return _modules.ToArray(); }
        }

        /// <summary>
        /// The module classes (V1 or V2 IGenericClientStub, of any visibility) of the assembly, in
        /// the order they are given; a module's steps run in the order its assembly was added.
        /// </summary>
        public void AddModules(string assemblyPath)
        {
            var assembly = Assembly.LoadFrom(assemblyPath);
            lock (_moduleFolders)
            {
                _moduleFolders.Add(System.IO.Path.GetDirectoryName(assemblyPath));
            }
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(type => type != null).ToArray();
            }
            var moduleTypes = types.Where(type => type.IsClass && !type.IsAbstract &&
                                                  (typeof(IGenericClientStub).IsAssignableFrom(type) ||
                                                   typeof(Api.Common.V2.IGenericClientStub).IsAssignableFrom(type)))
                                   .ToList();
            if (moduleTypes.Count == 0)
            {
                _logger.Warn("No module in {0}", assemblyPath);
            }
            foreach (var type in moduleTypes)
            {
                _logger.Info("Module {0} from {1}", type.FullName, assembly.GetName().Name);
                _modules.Add(Activator.CreateInstance(type));
            }
        }

        /// <summary>
        /// Registers, wires and activates every module, each step for all modules before the next.
        /// A module whose step fails is logged and the others go on.
        /// </summary>
        public void Start()
        {
            var registrar = new ServiceRegistrar(_builder);
            ForEachModule("RegisterComponents", m => m.RegisterComponents(registrar), m => m.RegisterComponents(registrar));
            _container = _builder.Build();
            var locator = new ServiceLocator(_container);
            ForEachModule("WireComponents", m => m.WireComponents(locator), m => m.WireComponents(locator));
            ForEachModule("ActivateComponents", m => m.ActivateComponents(locator), m => m.ActivateComponents(locator));
        }

        /// <summary>
        /// The host's UI thread: makes the application and its main window on the calling thread,
        /// starts the modules there and runs its loop until Quit. The loop also runs the Windows
        /// Forms windows (drawing, timers, keys), as the real host's loop does.
        /// </summary>
        public void Run()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
            new Application { MainWindow = new Window() };
            var pump = new DispatcherTimer(TimeSpan.FromMilliseconds(20), DispatcherPriority.Background,
                                           (s, e) => System.Windows.Forms.Application.DoEvents(), _dispatcher);
            pump.Start();
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                Start();
                _logger.Info("Modules started");
            }));
            // A frame of its own: Mono's Dispatcher.Run can run on one thread of the process only.
            Dispatcher.PushFrame(_frame);
            pump.Stop();
        }

        /// <summary>
        /// Ends the host the way the real one ends when its main window closes: Closed is raised,
        /// the modules' container is disposed, and Run returns. A dispose that hangs (as a channel's
        /// close can under Mono) is left after 10 s.
        /// </summary>
        public void Quit()
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                Application.Current.Shutdown();
                var container = _container;
                if (container != null && !Task.Run(() => container.Dispose()).Wait(TimeSpan.FromSeconds(10)))
                {
                    _logger.Warn("The modules' container is not disposed after 10 s");
                }
                _frame.Continue = false;
            }));
        }

        /// <summary>
        /// A click on the tray icon with the given number (from 1), on the UI thread; no such icon
        /// throws here.
        /// </summary>
        public void ClickTrayIcon(int number)
        {
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, Shell.TrayIconClick(number));
        }

        private void ForEachModule(string step, Action<IGenericClientStub> forV1, Action<Api.Common.V2.IGenericClientStub> forV2)
        {
            foreach (var module in _modules)
            {
                Step(module, step, () =>
                {
                    var v1Module = module as IGenericClientStub;
                    if (v1Module != null) forV1(v1Module);
                    else forV2((Api.Common.V2.IGenericClientStub)module);
                });
            }
        }

        /// <summary>
        /// A module's own libraries stand beside it; they are taken from there in whatever version
        /// they have (a preserialized resource names System.Resources.Extensions 4.0.0.0).
        /// </summary>
        private Assembly ResolveFromModuleFolders(object sender, ResolveEventArgs args)
        {
            var file = new AssemblyName(args.Name).Name + ".dll";
            lock (_moduleFolders)
            {
                foreach (var folder in _moduleFolders)
                {
                    var path = System.IO.Path.Combine(folder, file);
                    if (System.IO.File.Exists(path))
                    {
                        return Assembly.LoadFrom(path);
                    }
                }
            }
            return null;
        }

        private void Step(object module, string step, Action action)
        {
            try
            {
                action();
                _logger.Info("{0}.{1} done", module.GetType().Name, step);
            }
            catch (Exception ex)
            {
                _logger.Error(module.GetType().Name + "." + step + " failed:", ex);
            }
        }

        private class ServiceRegistrar : Api.Common.V2.IServiceRegistrar
        {
            private readonly ContainerBuilder _builder;

            public ServiceRegistrar(ContainerBuilder builder)
            {
                _builder = builder;
            }

            public ITypeRegistration RegisterType<T>()
            {
                return new TypeRegistration(_builder.RegisterType(typeof(T)));
            }
        }

        private class TypeRegistration : ITypeRegistration
        {
            private readonly IRegistrationBuilder<object, ConcreteReflectionActivatorData, SingleRegistrationStyle> _registration;

            public TypeRegistration(IRegistrationBuilder<object, ConcreteReflectionActivatorData, SingleRegistrationStyle> registration)
            {
                _registration = registration;
            }

            public ITypeRegistration As<TService>()
            {
                _registration.As(typeof(TService));
                return this;
            }

            public void Singleton()
            {
                _registration.SingleInstance();
            }
        }

        private class ServiceLocator : Api.Common.V2.IServiceLocator
        {
            private readonly IContainer _container;

            public ServiceLocator(IContainer container)
            {
                _container = container;
            }

            public T Resolve<T>()
            {
                return _container.Resolve<T>();
            }
        }
    }
}
