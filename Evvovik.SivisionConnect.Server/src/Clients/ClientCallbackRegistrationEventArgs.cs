/*
 * Carries one callback registry item as event data; the item is fixed at construction because its
 * setter is private.
 */
using System;

namespace Evvovik.SivisionConnect.Server.Clients
{
    public class ClientCallbackRegistrationEventArgs<TCallback> : EventArgs
    {
        public ClientCallbackRegistrationEventArgs(IClientCallbackRegistryItem<TCallback> item)
        {
            Item = item;
        }

        public virtual IClientCallbackRegistryItem<TCallback> Item { get; private set; }
    }
}
