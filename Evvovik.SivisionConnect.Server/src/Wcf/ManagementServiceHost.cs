/*
 * Binds the management service implementation to the generic WCF host, so each management session
 * can read the shared server environment and the registry of management client callbacks from its
 * host.
 */
using Evvovik.SivisionConnect.Management;
using Evvovik.SivisionConnect.Server.Camera;
using Evvovik.SivisionConnect.Server.Clients;
namespace Evvovik.SivisionConnect.Server.Wcf
{
    /// <summary>
    /// WCF Service Host for Management Service
    /// </summary>
    internal class ManagementServiceHost : ServiceHost<SivisionConnectServerEnvironment,ISivisionConnectManagementServiceCallback>
    {
        public ManagementServiceHost(SivisionConnectServerEnvironment environment, Clients.IClientCallbackRegistry<ISivisionConnectManagementServiceCallback> clientRegistry) : base(typeof(SivisionConnectManagementService), environment, clientRegistry)
        {
        }
    }
}
