using System;

namespace Evvovik.SivisionConnect.Client.Management
{
	/// <summary>
	/// This class provides helpers to work synchronously with the WCF proxy
	/// </summary>
	public static class SivisionConnectManagementClientHelper
	{
		/// <summary>
		/// Synchronizes the specified action of the client and service by using the clients SyncRoot.
		/// </summary>
		/// <typeparam name="TResult">The type of the result.</typeparam>
		/// <param name="client">The client.</param>
		/// <param name="action">The action.</param>
		/// <exception cref="System.ArgumentNullException">action</exception>
		public static TResult Synchronized<TResult>(this SivisionConnectClientBase<Evvovik.SivisionConnect.Management.ISivisionConnectManagementService, Evvovik.SivisionConnect.Management.ISivisionConnectManagementServiceCallbackHandler> client, SynchronizedInvoker<TResult, Evvovik.SivisionConnect.Management.ISivisionConnectManagementService> action, bool swallowExceptions = false)
		{
			// Any failure, including the ArgumentNullException for a null action, is rethrown
			// unless swallowExceptions is true, in which case the caller gets default(TResult).
			try
			{
				if (action == null)
					throw new ArgumentNullException("action");

				if (client != null
					&& client.Service != null)
				{
					lock (client.SyncRoot)
					{
						// Checked again inside the lock because Service can be cleared between the
						// first check and acquiring SyncRoot.
						if (client != null
							&& client.Service != null)
						{
							return action(client.Service);
						}
					}
				}
			}
			catch (Exception)
			{
				if (!swallowExceptions)
				{
					throw;
				}
			}

			// Reached when the client or its service is null, or when an exception was swallowed;
			// callers cannot tell these apart from a real default result.
			return default(TResult);
		}
		/// <summary>
		/// Synchronizes the specified action of the client and service by using the clients SyncRoot.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="action">The action.</param>
		public static void Synchronized(this SivisionConnectClientBase<Evvovik.SivisionConnect.Management.ISivisionConnectManagementService, Evvovik.SivisionConnect.Management.ISivisionConnectManagementServiceCallbackHandler> client, Action<Evvovik.SivisionConnect.Management.ISivisionConnectManagementService> action)
		{
			// A null client or service makes this a silent no-op, and unlike the generic overload
			// exceptions from the action always propagate.
			if (client != null && client.Service != null)
			{
				lock (client.SyncRoot)
				{
					// Rechecked under the lock so the action never receives a service that was
					// cleared while waiting.
					if (client.Service != null)
					{
						action(client.Service);
					}
				}
			}
		}
	}
}
