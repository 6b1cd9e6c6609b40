namespace Evvovik.SivisionConnect.Server.Clients
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Evvovik.Diagnostics;
    using Evvovik.SivisionConnect.Server.Camera;
    using Evvovik.SivisionConnect.Server.Shared;

    /// <summary>
    /// Client callbacks registry
    /// </summary>
    /// <typeparam name="TCallback">Type of client callbacks this registry keeps</typeparam>
    /// <remarks>
    /// Keeps the callbacks of multiple clients in order to be able to propagate client-specific events.
    /// <seealso cref="ClientCallbackRegistryExtensions.IsOpened{TCallback}"/>
    /// </remarks>
    internal partial class ClientCallbackRegistry<TCallback> : Singleton<ClientCallbackRegistry<TCallback>, IClientCallbackRegistry<TCallback>>, IClientCallbackRegistry<TCallback>
    {
        private EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> registered;

        private EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> unregistered;

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientCallbackRegistry{TCallback}"/>.
        /// </summary>
        public ClientCallbackRegistry()
        {
            // Entries are keyed by the callback instance, so one callback can have only one entry.
            this.Subscribers = new Dictionary<TCallback, ClientCallbackRegistryItem<TCallback>>(CallbackReferenceComparer.Instance);
        }

        /// <summary>
        /// Performs disposal
        /// </summary>
        /// <param name="disposing">Determines whether disposal was triggered by Dispose method call</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Entries are disposed and cleared under the same lock as registration, so no
                // unregistration overlaps this pass; Unregistered is not raised for these entries.
                lock (this.Subscribers)
                {
                    foreach (ClientCallbackRegistryItem<TCallback> item in this.Subscribers.Values)
                    {
                        item.Dispose();
                    }

                    this.Subscribers.Clear();
                }
            }

            // The base disposal runs even when disposing is false, while entries are only released
            // on an explicit Dispose.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets list of currently subscribed clients
        /// </summary>
        protected virtual IDictionary<TCallback, ClientCallbackRegistryItem<TCallback>> Subscribers { get; private set; }

        internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Checks if this register contains entry for the <paramref name="key"/> specified
        /// </summary>
        /// <param name="key">Callback to search</param>
        /// <returns>True if callback found</returns>
        public bool Contains(TCallback key)
        {
            // Contains and Count read the dictionary under the same lock as registration.
            lock (this.Subscribers)
            {
                return this.Subscribers.ContainsKey(key);
            }
        }

        /// <summary>
        /// Gets count of registered callbacks
        /// </summary>
        public int Count
        {
            get
            {
                lock (this.Subscribers)
                {
                    return this.Subscribers.Count;
                }
            }
        }

        /// <summary>
        /// Registers client in callbacks registry
        /// </summary>
        /// <param name="clientKey">Client key which gets registered</param>
        /// <param name="callback">Callback instance</param>
        /// <returns>Client item registered</returns>
        public IClientCallbackRegistryItem<TCallback> Register(ClientKey clientKey, TCallback callback)
        {
            if (clientKey == null)
            {
                throw new ArgumentNullException("clientKey");
            }

            // ReferenceEquals is used because TCallback is unconstrained and may not support the
            // == operator.
            if (object.ReferenceEquals(callback, null))
            {
                throw new ArgumentNullException("callback");
            }

            // Only callbacks whose channel is open are accepted, so entries are not created for
            // clients that are already gone.
            if (!ClientCallbackRegistryExtensions.IsOpened(callback))
            {
                throw new ArgumentException("Callback is not open", "callback");
            }

            return this.Register(clientKey, callback, false);
        }

        /// <summary>
        /// Raised when client registers
        /// </summary>
        public event EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> Registered
        {
            add
            {
                EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> current = this.registered;
                EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> assumed;
                do
                {
                    assumed = current;
                    EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> combined = (EventHandler<ClientCallbackRegistrationEventArgs<TCallback>>)Delegate.Combine(assumed, value);
                    // The combined list is stored only if the field still holds the value read;
                    // otherwise the loop retries with the newer value, so concurrent subscribers
                    // never overwrite each other without a lock.
                    current = Interlocked.CompareExchange(ref this.registered, combined, assumed);
                }
                while ((object)current != assumed);
            }

            remove
            {
                EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> current = this.registered;
                EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> assumed;
                do
                {
                    assumed = current;
                    EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> removed = (EventHandler<ClientCallbackRegistrationEventArgs<TCallback>>)Delegate.Remove(assumed, value);
                    // Same compare-and-swap retry as in add; removing a handler that is not
                    // subscribed leaves the list unchanged and ends the loop after one pass.
                    current = Interlocked.CompareExchange(ref this.registered, removed, assumed);
                }
                while ((object)current != assumed);
            }
        }

        /// <summary>
        /// Raises <see cref="Registered"/> event
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected virtual void OnRegistered(ClientCallbackRegistrationEventArgs<TCallback> e)
        {
            // No handler is called when nothing is subscribed.
            if (this.registered != null)
            {
                this.registered(this, e);
            }
        }

        /// <summary>
        /// Given callback instance will be unregistered
        /// </summary>
        /// <param name="callback">Callback to unregister</param>
        /// <returns>Client which was unregistered</returns>
        protected internal virtual ClientCallbackRegistryItem<TCallback> Unregister(TCallback callback)
        {
            lock (this.Subscribers)
            {
                if (this.Contains(callback))
                {
                    ClientCallbackRegistryItem<TCallback> item = this.Subscribers[callback];
                    // Client keys are only logged through the mask.
                    AppLogHelper.Log(Log, this, AppLogEntryType.Trace, () => string.Concat("Unregistering client ", CameraEnvironmentHelper.Mask(item.ClientKey)));
                    this.Subscribers.Remove(callback);
                    AppLogHelper.Log(Log, this, AppLogEntryType.Verbose, () => string.Concat("Client ", CameraEnvironmentHelper.Mask(item.ClientKey), " unregistered"));
                    // The item is disposed before Unregistered is raised, so handlers receive an
                    // entry that has already been released.
                    item.Dispose();
                    // Handlers run inside the lock on Subscribers, so they must not wait on
                    // another thread that needs this registry.
                    this.OnUnregistered(new ClientCallbackRegistrationEventArgs<TCallback>(item));

                    return item;
                }

                string message = "Could not unregister unknown client";
                AppLogHelper.Log(Log, this, AppLogEntryType.Trace, () => message);
                // An unknown callback is an error rather than a no-op, so unregistering the same
                // callback twice throws on the second call.
                throw new KeyNotFoundException(message);
            }
        }

        /// <summary>
        /// Unregister client by client key
        /// </summary>
        /// <param name="clientKey">Client key of client to unregister</param>
        /// <returns>Unregistered client</returns>
        /// <remarks>
        /// Looks up clients via foreach scan.
        /// </remarks>
        public IClientCallbackRegistryItem<TCallback> Unregister(ClientKey clientKey)
        {
            if (clientKey == null)
            {
                throw new ArgumentNullException("clientKey");
            }

            try
            {
                // Client keys are not the dictionary key, so this is a linear scan; if several
                // entries share a key, only the first one found is removed.
                IClientCallbackRegistryItem<TCallback> found = this.ItemByClient(clientKey);
                if (found == null)
                {
                    throw new KeyNotFoundException();
                }

                return this.Unregister(found.Callback);
            }
            catch (KeyNotFoundException)
            {
                string message = "Could not unregister unknown client " + CameraEnvironmentHelper.Mask(clientKey);
                AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => message);
                throw new KeyNotFoundException(message);
            }
        }

        /// <summary>
        /// Finds registered client by client key (search for first occurrence)
        /// </summary>
        /// <param name="clientKey">Client key for which client item should be found</param>
        /// <returns>Client item represented by interface</returns>
        public IClientCallbackRegistryItem<TCallback> ItemByClient(ClientKey clientKey)
        {
            lock (this.Subscribers)
            {
                // Entries are compared with Equals on the stored key, so a null clientKey matches
                // nothing and returns null.
                return this.Subscribers.Values.FirstOrDefault(item => item.ClientKey.Equals(clientKey));
            }
        }

        /// <summary>
        /// Raised when client unregisters
        /// </summary>
        public event EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> Unregistered
        {
            add
            {
                EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> current = this.unregistered;
                EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> assumed;
                do
                {
                    assumed = current;
                    EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> combined = (EventHandler<ClientCallbackRegistrationEventArgs<TCallback>>)Delegate.Combine(assumed, value);
                    current = Interlocked.CompareExchange(ref this.unregistered, combined, assumed);
                }
                while ((object)current != assumed);
            }

            remove
            {
                EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> current = this.unregistered;
                EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> assumed;
                do
                {
                    assumed = current;
                    EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> removed = (EventHandler<ClientCallbackRegistrationEventArgs<TCallback>>)Delegate.Remove(assumed, value);
                    current = Interlocked.CompareExchange(ref this.unregistered, removed, assumed);
                }
                while ((object)current != assumed);
            }
        }

        /// <summary>
        /// Rises <see cref="Unregistered"/> event
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected virtual void OnUnregistered(ClientCallbackRegistrationEventArgs<TCallback> e)
        {
            if (this.unregistered != null)
            {
                this.unregistered(this, e);
            }
        }

        /// <summary>
        /// Iterates over each registered callback instance and calls action.
        /// exceptions from action will get propagated outside of this method
        /// </summary>
        /// <param name="action">Action to be performed</param>
        public void ForEach(Action<ClientKey, TCallback> action)
        {
            ClientCallbackRegistryItem<TCallback>[] items;
            lock (this.Subscribers)
            {
                // copy to avoid collection modification inside of action
                items = this.Subscribers.Values.ToArray();
            }

            // The action runs after the lock is released, so calls do not block other
            // registrations, unregistrations and lookups; an exception from one item stops
            // the loop for the items after it.
            foreach (ClientCallbackRegistryItem<TCallback> item in items)
            {
                item.PerformAction(action);
            }
        }
    }
}
