/*
 * Holds the registry of management-service client callbacks that is passed in at construction.
 * Subclasses can replace the registry through the protected setter.
 */
using Evvovik.SivisionConnect.Management;
using Evvovik.SivisionConnect.Server.Clients;

namespace Evvovik.SivisionConnect.Server.Management
{
    internal class ManagementEnvironment
    {
        public ManagementEnvironment(IClientCallbackRegistry<ISivisionConnectManagementServiceCallback> clientRegistry)
        {
            ClientRegistry = clientRegistry;
        }

        public virtual IClientCallbackRegistry<ISivisionConnectManagementServiceCallback> ClientRegistry { get; protected set; }
    }
}
