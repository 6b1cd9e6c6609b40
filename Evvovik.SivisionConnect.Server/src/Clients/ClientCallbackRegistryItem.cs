/*
 * Keeps one client callback in a registry and removes it there when the client's channel ends or
 * stops working. The constructor hooks Faulted and Closed on the callback, when it is a WCF
 * communication object, and on the current operation's InstanceContext; any of these events
 * unregisters the callback from the owning registry. PerformAction runs a caller's action against
 * the callback only while it reports open, and any failure there also unregisters it. Dispose
 * detaches the same handlers again.
 */
namespace Evvovik.SivisionConnect.Server.Clients
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.ServiceModel;
    using Evvovik.Diagnostics;
    using Evvovik.SivisionConnect.Server.Camera;

    /// <summary>
    /// Encapsulates a single callback entry in the registry
    /// </summary>
    /// <typeparam name="TCallback">Type of the callback</typeparam>
    internal class ClientCallbackRegistryItem<TCallback> : IClientCallbackRegistryItem<TCallback>, IDisposable
    {
        #region Construction & Destruction

        public ClientCallbackRegistryItem(ClientCallbackRegistry<TCallback> registry, TCallback callback, ClientKey clientKey)
        {
            // Created here, so CustomData is never null for callers.
            this.CustomData = new Dictionary<Type, object>();
            this.Registry = registry;
            this.Callback = callback;
            this.ClientKey = clientKey;

            // A callback that is not an ICommunicationObject raises no channel events, so it
            // leaves the registry only through session events or a failed PerformAction.
            var comObjCallback = this.Callback as ICommunicationObject;
            if (comObjCallback != null)
            {
                comObjCallback.Faulted += this.CallbackFaulted;
                comObjCallback.Closed += this.CallbackClosed;
            }

            // Under Mono the callback channel raises neither event when the client's connection
            // ends; the session's InstanceContext is closed then, so it is watched as well.
            this.Session = OperationContext.Current != null ? OperationContext.Current.InstanceContext : null;
            // Session is null when the item is built outside a WCF operation, and then only the
            // callback's own events are watched.
            if (this.Session != null)
            {
                this.Session.Faulted += this.CallbackFaulted;
                this.Session.Closed += this.CallbackClosed;
            }
        }

        /// <summary>
        /// The subscribed event sources hold references to this item, so the finalizer can run only
        /// once they are unreachable too; it passes false so no other managed object is touched.
        /// </summary>
        ~ClientCallbackRegistryItem()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removing a handler that was never added has no effect, so calling Dispose more than once
        /// does no harm.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                var comObjCallback = this.Callback as ICommunicationObject;
                if (comObjCallback != null)
                {
                    comObjCallback.Faulted -= this.CallbackFaulted;
                    comObjCallback.Closed -= this.CallbackClosed;
                }

                if (this.Session != null)
                {
                    this.Session.Faulted -= this.CallbackFaulted;
                    this.Session.Closed -= this.CallbackClosed;
                }
            }
        }

        #endregion
        #region Properties/Indexers/Events

        internal ClientCallbackRegistry<TCallback> Registry { get; private set; }

        /// <summary>
        /// The InstanceContext of the WCF session that registered the callback, if any
        /// </summary>
        private InstanceContext Session { get; set; }

        /// <summary>
        /// Gets the reference to the callback
        /// </summary>
        public TCallback Callback { get; protected set; }

        /// <summary>
        /// Gets the client association
        /// </summary>
        public ClientKey ClientKey { get; protected set; }

        #endregion
        #region Methods/Operators

        protected virtual void CallbackClosed(object sender, EventArgs e)
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Debug, () => "Callback closed. Starting housekeeping.");

            try
            {
                // The callback and the session can each raise Faulted and Closed, so this handler
                // may run several times for one client; the Contains check lets the later runs
                // skip Unregister.
                if (this.Registry.Contains(this.Callback))
                {
                    this.Registry.Unregister(this.Callback);
                }
            }
            catch (Exception ex)
            {
                // The handler runs inside an event raised by WCF, so errors are only logged rather
                // than passed back to the code that raised the event.
                AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error during housekeeping. " + ex);
            }
        }

        /// <summary>
        /// Same housekeeping as CallbackClosed, logged as a warning instead of a debug entry.
        /// </summary>
        protected virtual void CallbackFaulted(object sender, EventArgs e)
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Callback faulted. Starting housekeeping.");
            try
            {
                if (this.Registry.Contains(this.Callback))
                {
                    this.Registry.Unregister(this.Callback);
                }
            }
            catch (Exception ex)
            {
                AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error during housekeeping. " + ex);
            }
        }

        public override string ToString()
        {
            return this.ClientKey.Mask().ToString();
        }

        internal void PerformAction(Action<ClientKey, TCallback> action)
        {
            try
            {
                AppLogHelper.Log(Log, this, AppLogEntryType.Debug, () => "Performing action on client");

                // Checking first sends a closed channel down the same cleanup path as a failed
                // call, without calling into the channel.
                if (this.Callback.IsOpened())
                {
                    action(this.ClientKey, this.Callback);
                }
                else
                {
                    // Thrown only to reach the catch below.
                    throw new InvalidOperationException("Callback channel not open");
                }
            }
            catch (Exception callbackEx)
            {
                // Any exception from the action, not only a channel error, unregisters the client,
                // and nothing reaches the caller, so callers cannot tell whether the action ran.
                try
                {
                    AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Could not perform action. Reason: " + callbackEx);
                    AppLogHelper.Log(Log, this, AppLogEntryType.Info, () => "Starting housekeeping");

                    if (this.Registry.Contains(this.Callback))
                    {
                        this.Registry.Unregister(this.Callback);
                    }
                }
                catch (Exception ex)
                {
                    AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error during housekeeping. " + ex);
                }
            }
        }

        #endregion
        #region Fields/Constants

        /// <summary>
        /// Static and read-only, so every item of the same closed TCallback type shares this one
        /// logger.
        /// </summary>
        internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        public virtual IDictionary<Type, object> CustomData
        {
            get;
            private set;
        }
    }

}
