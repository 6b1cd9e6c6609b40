/*
 * Extends the WCF ServiceHost with a server environment and a client callback registry, which
 * service instances fetch through OperationContext.Current.Host. It also reports the address and
 * port of the first net.tcp endpoint. ApplyConfig switches loading of settings from the
 * application config file on or off.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Evvovik.Diagnostics;
using Evvovik.SivisionConnect.Camera;
using Evvovik.SivisionConnect.Server.Camera;
using Evvovik.SivisionConnect.Server.Clients;
using Evvovik.SivisionConnect.Management;

namespace Evvovik.SivisionConnect.Server.Wcf
{
    /// <summary>
    /// WCF Service Host with fluent registration of extension implementations
    /// </summary>
    public class ServiceHost<TEnvironment,TCallback> : ServiceHost
    {
        #region Properties
        /// <summary>
        /// Because this is static in a generic class, each closed host type, such as the camera
        /// host and the management host, has its own flag. WCF calls ApplyConfiguration from inside
        /// the base constructor, so the flag must be set before a host is created.
        /// </summary>
        public static bool ApplyConfig { get; set; }
        public virtual TEnvironment Environment { get; protected set; }
        public IClientCallbackRegistry<TCallback> ClientRegistry { get; protected set; }
        public string EndpointAddress
        {
            get
            {
                var result = Description.Endpoints.Where(endpoint => endpoint.Address.Uri.Scheme.ToUpperInvariant().Equals("NET.TCP"))
                                                  .Select(endpoint => endpoint.Address.Uri.ToString())
                                                  .FirstOrDefault();
                return result;
            }
        }
        public int PortNumber
        {
            get
            {
                var result = Description.Endpoints.Where(endpoint => endpoint.Address.Uri.Scheme.ToUpperInvariant().Equals("NET.TCP"))
                                                 .Select(endpoint => endpoint.Address.Uri.Port)
                                                 .FirstOrDefault();
                return result;
            }
        }
        #endregion


        #region Constructors
        public ServiceHost(Type serviceType, TEnvironment environment, IClientCallbackRegistry<TCallback> clientRegistry) : base(serviceType)
        {
            // These are assigned only after the base constructor has built the description, so
            // ApplyConfiguration cannot use them.
            Environment = environment;
            ClientRegistry = clientRegistry;
        }
        #endregion


        protected override void ApplyConfiguration()
        {
            // When the flag is false, no service or endpoint settings come from the config file,
            // and endpoints come only from code.
            if (ApplyConfig)
                base.ApplyConfiguration();
        }
    }
}
