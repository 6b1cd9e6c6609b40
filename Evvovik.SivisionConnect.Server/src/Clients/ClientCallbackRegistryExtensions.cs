/*
 * Reads per-client data from a callback registry. It can return a client's callback cast to a
 * narrower type, but only while that callback's channel is open. It can also return the client's
 * configuration settings from the item's custom data, falling back to shared defaults.
 */
using System.Linq;
using System.ServiceModel;
using Evvovik.SivisionConnect.Camera;

namespace Evvovik.SivisionConnect.Server.Clients
{
    internal static class ClientCallbackRegistryExtensions
    {
        /// <summary>
        /// Gets the mask of the registered client or default if registered client or mask is not present
        /// </summary>
        public static TMask GetCallbackByClient<TSource, TMask>(this IClientCallbackRegistry<TSource> source,
                                                                ClientKey clientKey)
            where TMask : TSource
        {
            var item = source.ItemByClient(clientKey);
            // A missing item yields default; the explicit cast throws if the stored callback is
            // not a TMask.
            var callback = (item == null) ? default(TMask) : (TMask) item.Callback;
            return IsOpened(callback) ? callback : default(TMask);
        }

        public static bool IsOpened<TCallback>(this TCallback callback)
        {
            // Plain callbacks count as open whenever they are non-null. WCF communication objects
            // count as open only in the Opened state, so faulted or closed channels are treated as
            // absent.
            return callback != null && (!(callback is ICommunicationObject) || (callback as ICommunicationObject).State == CommunicationState.Opened);
        }

        /// <summary>
        /// Gets ClientConfigurationSettings for the camera client if exists. Otherwise ClientConfigurationSettings.Default.
        /// </summary>
        public static ClientConfigurationSettings GetClientConfigurationSettingsOrDefault<T>(this IClientCallbackRegistry<T> clientCallbackRegistry, ClientKey clientKey)
        {
            var item = (clientKey == null || clientCallbackRegistry == null) ? null : clientCallbackRegistry.ItemByClient(clientKey);
            // The first custom data entry keyed by the ClientConfigurationSettings type wins. A
            // null value stored there still falls through to the default.
            var clientConfigurationSettings = (clientKey == null || item == null) ? null :
                (from data in item.CustomData where data.Key == typeof(ClientConfigurationSettings) select (ClientConfigurationSettings)data.Value).FirstOrDefault();
            return clientConfigurationSettings ?? ClientConfigurationSettings.Default;
        }
    }
}
