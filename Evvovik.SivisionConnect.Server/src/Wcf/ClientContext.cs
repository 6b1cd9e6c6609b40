using System;
using System.ServiceModel;
using Evvovik.Diagnostics;
using Evvovik.SivisionConnect.Management;
using Evvovik.SivisionConnect.Server.Camera;
using Evvovik.SivisionConnect.Server.Clients;
using Evvovik.SivisionConnect.Camera;
namespace Evvovik.SivisionConnect.Server.Wcf
{
    /// <summary>
    /// Client Context class to be used with WCF.
    /// creates a context extension to share 
    /// a client context amongst operation contexts in session per instance context.
    /// we need to return null if there is no current context. 
    /// that allows us to use this class outside of a service implementation.
    /// </summary>
    internal class ClientContext : IExtension<InstanceContext>
    {
        #region Properties
        /// <summary>
        /// Set by Register and read back by Unregister and ToString; null until the client on this
        /// session has registered.
        /// </summary>
        public ClientKey ClientKey { get; set; }
        /// <summary>
        /// Gets the current ClientContext in context of a service implementation
        /// if there is no current client context, null is returned.
        /// </summary>
        /// <value>The current.</value>
        public static ClientContext Current
        {
            get
            {
                ClientContext clientContext = null;
                // Outside a service call OperationContext.Current is null, so the property returns
                // null instead of throwing.
                if (OperationContext.Current != null && OperationContext.Current.InstanceContext != null)
                {
                    try
                    {
                        // One ClientContext per InstanceContext; with PerSession instancing every
                        // call of the same session finds the same object.
                        clientContext = OperationContext.Current.InstanceContext.Extensions.Find<ClientContext>();
                        if (clientContext == null)
                        {
                            // Created lazily on first access and attached to the instance context,
                            // so later calls in the session see the key stored here.
                            clientContext = new ClientContext();
                            OperationContext.Current.InstanceContext.Extensions.Add(clientContext);
                        }
                    }
                    catch(Exception)
                    {
                        // no operation context anymore, force return null
                    }
                }

                // Null when there is no operation context or the lookup threw; callers must check
                // for null.
                return clientContext;
            }
        }
        #endregion

        #region IExtension<InstanceContext> Members


        /// <summary>
        /// Members of IExtension we don't care about.
        /// </summary>
        /// <param name="owner">The owner.</param>
        void IExtension<InstanceContext>.Attach(InstanceContext owner) { }


        /// <summary>
        /// Members of IExtension we don't care about.
        /// </summary>
        /// <param name="owner">The owner.</param>
        void IExtension<InstanceContext>.Detach(InstanceContext owner) { }

        #endregion
    }
}
