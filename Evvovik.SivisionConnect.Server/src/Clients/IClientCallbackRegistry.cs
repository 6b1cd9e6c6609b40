/*
 * Declares a registry that pairs client keys with callbacks of type TCallback, raises events on
 * registration and unregistration, looks up entries by client and iterates over all pairs. Each
 * entry is a disposable item exposing its callback, its client key and a custom data dictionary
 * keyed by type.
 */
using System;
using System.Collections.Generic;

namespace Evvovik.SivisionConnect.Server.Clients
{
   public interface IClientCallbackRegistry<TCallback>
   {
      int Count
      {
         get;
      }

      IClientCallbackRegistryItem<TCallback> Register (ClientKey clientKey, TCallback callback);

      event EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> Registered;

      IClientCallbackRegistryItem<TCallback> Unregister (ClientKey clientKey);

      event EventHandler<ClientCallbackRegistrationEventArgs<TCallback>> Unregistered;

      IClientCallbackRegistryItem<TCallback> ItemByClient (ClientKey clientKey);

      void ForEach (Action<ClientKey, TCallback> action);
   }

   public interface IClientCallbackRegistryItem<out TCallback> : IDisposable
   {
      TCallback Callback
      {
         get;
      }

      ClientKey ClientKey
      {
         get;
      }

      IDictionary<Type, object> CustomData
      {
         get;
      }
   }
}
