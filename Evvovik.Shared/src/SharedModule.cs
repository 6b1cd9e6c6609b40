/*
 * Registers the shared settings, dispatcher context, event aggregator and DatObj model provider as
 * singletons, while the wiring and activation steps do nothing.
 */
using Evvovik.Api.Common.V1;
using Evvovik.Shared.DatObj;
using Evvovik.Shared.Settings;
using Evvovik.Shared.Tools;

namespace Evvovik.Shared.Module
{
    public class SharedModule : IGenericClientStub
    {
        public void RegisterComponents(IServiceRegistrar serviceRegistrar)
        {
            serviceRegistrar.RegisterType<PluginSettings>().Singleton();
            serviceRegistrar.RegisterType<DispatcherContext>().Singleton();
            serviceRegistrar.RegisterType<EventAggregator>().Singleton();
            // Exposes the provider under both the provider and registrar interfaces in one
            // singleton registration.
            serviceRegistrar.RegisterType<DatObjModelProvider>().As<IDatObjModelProvider>().As<IDatObjModelRegistrar>().Singleton();
        }

        public void WireComponents(IServiceLocator serviceLocator)
        {

        }

        public void ActivateComponents(IServiceLocator serviceLocator)
        {

        }
    }
}
