using System;
using Evvovik.SivisionConnect.Camera;

namespace Evvovik.SivisionConnect.Client
{
	/// <summary>
	/// <see cref="SivisionConnectClientBase{TWcfContract,TCallbackWcfContract}"/> extensions.
	/// </summary>
	public static class SivisionConnectClientBaseHelper
	{
		/// <summary>
		/// Executes the specified <paramref name="action"/> within <see cref="SivisionConnectClientBase{TWcfContract,TCallbackWcfContract}.SyncRoot"/> synchronization context.
		/// </summary>
		/// <typeparam name="TResult">The type of the t result.</typeparam>
		/// <param name="client">The client.</param>
		/// <param name="action">The action.</param>
		/// <returns>TResult.</returns>
		public static TResult Synchronized<TResult>(this SivisionConnectClientBase<ISivisionConnectCameraService, ISivisionConnectCameraServiceCallbackHandler> client, SynchronizedInvoker<TResult, ISivisionConnectCameraService> action)
		{
			// The outer check avoids taking the lock when there is no service. The inner check
			// repeats it because Service can be cleared before the lock is taken. If it is null,
			// the result is default(TResult), which callers cannot tell apart from a real default
			// result.
			if (client != null && client.Service != null)
				lock (client.SyncRoot)
					if (client != null && client.Service != null)
						return action(client.Service);
			return default(TResult);
		}

		/// <summary>
		/// Executes the specified action in synchronized context.
		/// </summary>
		/// <param name="client">The client.</param>
		/// <param name="action">The action.</param>
		public static void Synchronized(this SivisionConnectClientBase<ISivisionConnectCameraService, ISivisionConnectCameraServiceCallbackHandler> client, Action<ISivisionConnectCameraService> action)
		{
			// If there is no client or service, the action is silently skipped.
			if (client != null && client.Service != null)
				lock (client.SyncRoot)
					if (client.Service != null)
						action(client.Service);
		}
	}
}
