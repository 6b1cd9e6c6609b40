using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using Evvovik.SivisionConnect.Client.Diagnostics;

namespace Evvovik.SivisionConnect.Client
{
	/// <summary>
	/// Base class for callback handlers for your WCF-:SivisionConnect: service.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
	public abstract class SivisionConnectServiceCallbackHandlerBase : ISivisionConnectServiceBaseCallback, IDisposable, ISivisionConnectServiceBaseCallbackHandler
	{
		/// <summary>
		/// Gets or sets the delegate for general logging output.
		/// </summary>
		/// <value>The log.</value>
		protected internal static LoggerDelegate Log { get { return _Log ?? LoggerDelegateHelper.Default; } set { _Log = value; } }
		/// <summary>
		/// A null value restores the fallback to LoggerDelegateHelper.Default, so setting Log to
		/// null never leaves the handler without a logger.
		/// </summary>
		private static LoggerDelegate _Log;

		#region Ctor
		/// <summary>
		/// Initializes a new instance of the <see cref="SivisionConnectServiceCallbackHandlerBase"/> class.
		/// </summary>
		/// <param name="service">The service.</param>
		/// <param name="sender">The sender.</param>
		public SivisionConnectServiceCallbackHandlerBase(ISivisionConnectServiceBase service, object sender)
		{
			this.Service = service;
			this.Sender = sender;
		}
		#endregion
		#region IDisposable
		/// <summary>
		/// Gets the service.
		/// </summary>
		/// <value>The service.</value>
		public virtual ISivisionConnectServiceBase Service { get; protected internal set; }

		/// <summary>
		/// Gets the service channel.
		/// </summary>
		/// <value>The service channel.</value>
		protected internal virtual ICommunicationObject ServiceChannel { get { return this.Service as ICommunicationObject; } }

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the <see cref="SivisionConnectServiceCallbackHandlerBase"/> is reclaimed by garbage collection.
		/// </summary>
		~SivisionConnectServiceCallbackHandlerBase()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Cleanup sets Service to null, so a second Dispose call, or the finalizer after an
			// explicit Dispose, returns here without doing anything.
			var service = this.Service;
			if (service == null)
				return;
			this.Cleanup();
		}

		/// <summary>
		/// Cleans up.
		/// </summary>
		protected void Cleanup()
		{
			var service = this.Service;
			var channel = this.ServiceChannel;

			try
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Verbose, () => "Cleaning up...");

				// Unregister is called only on an open channel, or when the service is not a
				// communication object at all. A channel in any other state is aborted instead,
				// since calls on it would throw.
				if (service != null && (channel == null || channel.State == CommunicationState.Opened))
					service.Unregister();
				else if (channel != null)
					channel.Abort();

				LoggerDelegateHelper.Log(Log, this, TraceLevel.Info, () => "Cleaned up");
			}
			catch (Exception exception)
			{
				// If Unregister fails, the channel is aborted so it is not left half open.
				if (channel != null)
					channel.Abort();
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Error cleaning up. Reason: " + exception);
			}
			finally
			{
				// This runs even when Unregister or Abort throws, so Service is always cleared and
				// later Dispose calls stop early.
				this.Service = null;
			}
		}
		#endregion
		#region ISivisionConnectServiceBaseCallback
		/// <summary>
		/// Gets the sender.
		/// </summary>
		/// <value>The sender.</value>
		public object Sender { get; protected internal set; }

		/// <summary>
		/// Occurs when [service shutting down].
		/// </summary>
		public event EventHandler<ServiceShuttingDownEventArgs> ServiceShuttingDown;

		/// <summary>
		/// Subscribers receive Sender, not this handler. Their exceptions are logged and not
		/// rethrown, and the finally block still cleans up after a failing subscriber.
		/// </summary>
		void ISivisionConnectServiceBaseCallback.ServiceShuttingDown(ServiceShuttingDownEventArgs e)
		{
			try
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Verbose, () => "Service shutting down");
				if (this.ServiceShuttingDown != null)
					this.ServiceShuttingDown(this.Sender, e);
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Info, () => "Service shut down");
			}
			catch (Exception exception)
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Error, () => "Error handling service shutdown. Reason: " + exception);
			}
			finally
			{
				// On a pool thread so that this callback returns at once: the answer to Unregister
				// comes in on the thread that runs the callbacks (Mono's WCF). The channel to the
				// going server is then aborted, which its close does not do under Mono, so that the
				// client learns of it (Closed) at once.
				ICommunicationObject channel = this.ServiceChannel;
				ThreadPool.QueueUserWorkItem(state =>
				{
					// Under the client's SyncRoot (this handler), so that no call of the client starts
					// between the Unregister and the server's end of the session: under Mono such a
					// call waits for its timeout (1 min), and the client's reconnect waits as long.
					lock (this)
					{
						// Cleanup's own Abort, after a failed Unregister, throws as well; it is logged, as
						// below, and not left to end the program on this pool thread.
						try
						{
							this.Cleanup();
						}
						catch (Exception exception)
						{
							LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Error cleaning up. Reason: " + exception);
						}
					}
					// Mono's Abort throws when the server has already shut the socket, and leaves the
					// channel open with no Closed; its failed write has marked the socket as
					// disconnected, so the second Abort closes the channel.
					for (int attempt = 0; attempt < 2 && channel != null && channel.State != CommunicationState.Closed; attempt++)
					{
						try
						{
							channel.Abort();
						}
						catch (Exception exception)
						{
							LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Error aborting the channel. Reason: " + exception);
						}
					}
				});
			}
		}
		#endregion
	}
}
