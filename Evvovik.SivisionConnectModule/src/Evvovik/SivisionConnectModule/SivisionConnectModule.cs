/*
 * Registers the camera client, management client and settings-page components as singletons, then
 * resolves the two clients, connects them and creates the config model. The host must call
 * RegisterComponents, WireComponents and ActivateComponents in that order, because activation uses
 * the fields that wiring fills and would fail on null fields otherwise.
 */
using Evvovik.Api.Common.V1;
using Evvovik.SivisionConnect;

namespace Evvovik.SivisionConnectModule
{
    class SivisionConnectModule : IGenericClientStub
    {
        #region members

        private CameraClientModel _cameraClient;
        private ManagementClient _managementClient;

        #endregion

        public void RegisterComponents(IServiceRegistrar serviceRegistrar)
        {
            serviceRegistrar.RegisterType<CameraClientModel>().Singleton();
            serviceRegistrar.RegisterType<ManagementClient>().Singleton();
            serviceRegistrar.RegisterType<SivisionConnectConfigModel>().Singleton();
            serviceRegistrar.RegisterType<SivisionConnectConfigView>().Singleton();
            serviceRegistrar.RegisterType<SivisionConnectConfigViewModel>().Singleton();
        }

        public void WireComponents(IServiceLocator serviceLocator)
        {
            _cameraClient = serviceLocator.Resolve<CameraClientModel>();
            _managementClient = serviceLocator.Resolve<ManagementClient>();
        }

        public void ActivateComponents(IServiceLocator serviceLocator)
        {
            _cameraClient.Connect();
            _managementClient.Connect();

            // Resolving the config model runs its constructor, which registers the settings page,
            // loads the stored camera configuration and pushes mount states. The returned instance
            // is not kept here.
            serviceLocator.Resolve<SivisionConnectConfigModel>();
        }
    }
}
