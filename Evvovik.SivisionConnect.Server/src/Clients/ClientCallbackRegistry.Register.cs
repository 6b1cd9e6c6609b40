namespace Evvovik.SivisionConnect.Server.Clients
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Evvovik.Diagnostics;
    using Evvovik.SivisionConnect.Server.Camera;

    internal partial class ClientCallbackRegistry<TCallback>
    {
        /// <summary>
        /// Adds the entry and raises <see cref="Registered"/>.
        /// </summary>
        /// <param name="clientKey">Client key which gets registered</param>
        /// <param name="callback">Callback instance</param>
        /// <param name="allowDuplicateClientKey">False refuses a key that another callback holds already</param>
        /// <returns>Client item registered</returns>
        /// <exception cref="ArgumentException">The callback, or the key unless allowed, is registered already.</exception>
        protected virtual IClientCallbackRegistryItem<TCallback> Register(ClientKey clientKey, TCallback callback, bool allowDuplicateClientKey)
        {
            lock (this.Subscribers)
            {
                if (this.Contains(callback))
                {
                    throw new ArgumentException("Callback is already registered", "callback");
                }

                if (!allowDuplicateClientKey && this.ItemByClient(clientKey) != null)
                {
                    throw new ArgumentException("Client " + CameraEnvironmentHelper.Mask(clientKey) + " is already registered", "clientKey");
                }

                AppLogHelper.Log(Log, this, AppLogEntryType.Trace, () => string.Concat("Registering client ", CameraEnvironmentHelper.Mask(clientKey)));
                ClientCallbackRegistryItem<TCallback> item = new ClientCallbackRegistryItem<TCallback>(this, callback, clientKey);
                this.Subscribers.Add(callback, item);
                AppLogHelper.Log(Log, this, AppLogEntryType.Verbose, () => string.Concat("Client ", CameraEnvironmentHelper.Mask(clientKey), " registered"));
                this.OnRegistered(new ClientCallbackRegistrationEventArgs<TCallback>(item));

                return item;
            }
        }

        /// <summary>
        /// Compares callbacks by reference: a WCF callback proxy under Mono does not equal itself
        /// (Equals goes through the channel), so a registered client could not be found again.
        /// </summary>
        private sealed class CallbackReferenceComparer : IEqualityComparer<TCallback>
        {
            public static readonly CallbackReferenceComparer Instance = new CallbackReferenceComparer();

            public bool Equals(TCallback x, TCallback y)
            {
                return object.ReferenceEquals(x, y);
            }

            public int GetHashCode(TCallback obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
