/*
 * Base for per-session WCF services: each client session gets its own instance, which lazily takes
 * the server environment and the client callback registry from the ServiceHost that hosts it.
 * Register stores the session's callback channel in the registry under the client's key and
 * remembers the key in the session's ClientContext. Unregister later reads that key to remove the
 * entry. Registry and shutdown failures reach the client as
 * FaultException<ClientRegistrationFault> with a code describing the case.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using Evvovik.SivisionConnect.Server.Camera;
using Evvovik.SivisionConnect.Server.Clients;
using Evvovik.SivisionConnect.Management;
using Evvovik.SivisionConnect.Camera;
using Evvovik.Diagnostics;

namespace Evvovik.SivisionConnect.Server.Wcf
{
    /// <summary>
    /// PerSession together with ConcurrencyMode.Multiple lets calls of the same session run at once
    /// on one instance, which is why the lazy properties lock.
    /// </summary>
    [ServiceBehaviorAttribute(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple, Namespace = "http://sivisionconnect.evvovik.example/")]
    internal abstract class SivisionConnectServiceBase<TService, TServiceCallback, TEnvironment> : IDisposable
        where TService : ISivisionConnectServiceBase
        where TEnvironment : SivisionConnectServerEnvironment
    {
        #region Fields
        internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IClientCallbackRegistry<TServiceCallback> _ClientRegistry;
        private TEnvironment _Environment;
        #endregion


        #region Properties
        public virtual IClientCallbackRegistry<TServiceCallback> ClientRegistry
        {
            get
            {
                // Double-checked: the outer test skips the lock once a value is set, and the inner
                // test keeps two concurrent calls from both assigning. If the host is not a
                // ServiceHost with matching type arguments, the value stays null and is looked up
                // again on the next read.
                if (_ClientRegistry == null)
                    lock (this)
                        if (_ClientRegistry == null)
                            if (OperationContext.Current.Host is ServiceHost<TEnvironment,TServiceCallback>)
                                _ClientRegistry = ((ServiceHost<TEnvironment, TServiceCallback>)OperationContext.Current.Host).ClientRegistry;
                return _ClientRegistry;
            }
            // Setting a value beforehand bypasses the host lookup.
            set { _ClientRegistry = value; }
        }
        public virtual TEnvironment Environment
        {
            get
            {
                // Same lazy lookup as ClientRegistry, but it reads the host's environment instead.
                if (_Environment == null)
                    lock (this)
                        if (_Environment == null)
                            if (OperationContext.Current.Host is ServiceHost<TEnvironment, TServiceCallback>)
                                _Environment = ((ServiceHost<TEnvironment, TServiceCallback>)OperationContext.Current.Host).Environment;
                return _Environment;
            }
            set { _Environment = value; }
        }
        #endregion


        #region Constructors
        protected SivisionConnectServiceBase() { }
        #endregion


        #region Functions
        protected virtual TServiceCallback GetCurrentCallbackChannel()
        {
            // Gives the channel for calling this session's client back; it works only while a
            // service operation runs, because it reads OperationContext.Current.
            return OperationContext.Current.GetCallbackChannel<TServiceCallback>();
        }


        public void Register(ClientKey clientKey)
        {
            // Registration is refused with a ServerIsShuttingDown fault before the registry is
            // touched. That fault is thrown outside the try, so it is not rewrapped below.
            AssertNotShuttingDown();
            AppLogHelper.Log(Log, this, AppLogEntryType.Debug, () => "Registering client " + clientKey);
            try
            {
                ClientRegistry.Register(clientKey, GetCurrentCallbackChannel());

                AppLogHelper.Log(Log, this, AppLogEntryType.Debug, () => "Remembering client " + clientKey.Mask() + " in client context");
                // Unregister takes no key parameter and relies on this value, so Register must
                // store it in the same session.
                ClientContext.Current.ClientKey = clientKey;

                AppLogHelper.Log(Log, this, AppLogEntryType.Info, () => "Client " + clientKey.Mask() + "registered");
            }
            catch (Exception ex)
            {
                string message = "Error registering client " + clientKey.Mask();
                AppLogHelper.Log(Log, this, AppLogEntryType.Error, () => message + ". Reason: " + ex);

                // An ArgumentException, including derived types such as ArgumentNullException, is
                // reported as ClientAlreadyRegistered; any other exception is reported as Unkown.
                if (ex is ArgumentException)
                    throw new FaultException<ClientRegistrationFault>(new ClientRegistrationFault(ClientRegistrationFaultCode.ClientAlreadyRegistered), message + "Reason: " + ex.Message);
                throw new FaultException<ClientRegistrationFault>(new ClientRegistrationFault(ClientRegistrationFaultCode.Unkown), message + "Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// With throwException false it only reports: it returns false while the environment is
        /// shutting down and true otherwise.
        /// </summary>
        protected virtual bool AssertNotShuttingDown(bool throwException = true)
        {
            if (Environment.IsShuttingDown)
            {
                if (throwException)
                    throw new FaultException<ClientRegistrationFault>(new ClientRegistrationFault(ClientRegistrationFaultCode.ServerIsShuttingDown), "Server is shutting down");
            }
            return !Environment.IsShuttingDown;
        }

        public void Unregister()
        {
            try
            {
                AppLogHelper.Log(Log, this, AppLogEntryType.Debug, () => "Unregistering client");
                // Reads the key that Register stored in this session's ClientContext. There is no
                // shutdown check here, so clients can still unregister while the server shuts
                // down.
                var clientKey = ClientContext.Current.ClientKey;
                    ClientRegistry.Unregister(clientKey);
                AppLogHelper.Log(Log, this, AppLogEntryType.Info, () => "Client + " + clientKey.Mask() + " unregistered");
            }
            catch (Exception ex)
            {
                string message = "Error unregistering client.";
                AppLogHelper.Log(Log, this, AppLogEntryType.Error, () => message + "Reason: " + ex);

                // A KeyNotFoundException maps to ClientKeyUnkown, and everything else maps to
                // Unkown.
                if (ex is KeyNotFoundException)
                    throw new FaultException<ClientRegistrationFault>(new ClientRegistrationFault(ClientRegistrationFaultCode.ClientKeyUnkown), message + "Reason: " + ex.Message);

                throw new FaultException<ClientRegistrationFault>(new ClientRegistrationFault(ClientRegistrationFaultCode.Unkown), message + "Reason: " + ex.Message);
            }
        }
        #endregion


        #region IDisposable Members
        /// <summary>
        /// Finalizes an instance of the SivisionConnectServiceBase class
        /// </summary>
        ~SivisionConnectServiceBase()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }


        public void Dispose()
        {
            // Do not change this code. Put clean-up code in Dispose(bool disposing) below.
            Dispose(true);
            // Skips the finalizer after explicit disposal, since cleanup has already run.
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Override point for cleanup: disposing is true when called from Dispose and false when
        /// called from the finalizer, where other managed objects must not be touched.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
        #endregion


        #region Overrides
        public override string ToString()
        {
            try
            {
                // Outside a service operation, both the session and the client key fall back to
                // null.
                string session = OperationContext.Current != null ? OperationContext.Current.SessionId : null;
                ClientKey clientKey = ClientContext.Current != null ? ClientContext.Current.ClientKey : null;
                return string.Format("Session={0}, Client={1}", session, clientKey.Mask());
            }
            catch
            {
                // Any exception while building the text falls back to the default object
                // description.
                return base.ToString();
            }
        }
        #endregion
    }
}
