/*
 * Binds the camera service implementation to the generic WCF host, so each camera session can read
 * the shared server environment and the registry of camera client callbacks from its host.
 */
using Evvovik.SivisionConnect.Server.Camera;
using Evvovik.SivisionConnect.Camera;
namespace Evvovik.SivisionConnect.Server.Wcf
{
    /// <summary>
    /// WCF Service Host for Camera Service
    /// </summary>
    internal class CameraServiceHost : ServiceHost<SivisionConnectServerEnvironment,ISivisionConnectCameraServiceCallback>
    {
        public CameraServiceHost(SivisionConnectServerEnvironment environment, Clients.IClientCallbackRegistry<ISivisionConnectCameraServiceCallback> clientRegistry) : base(typeof(SivisionConnectCameraService), environment, clientRegistry)
        {
        }
    }
}
