using System;
using System.Reflection;
using Evvovik.Can;
using Evvovik.Diagnostics;
using Evvovik.DentalUnitControl.CanDatObj;

namespace Evvovik.DentalUnitControl.Pcan
{
	/// <summary>
	/// Base class that implements the ICanMessageProducer and ICanMessageConsumer interfaces.
	/// </summary>
	/// <seealso cref="ICanMessageConsumer" />
	/// <seealso cref="ICanMessageConsumer" />
	/// <seealso cref="ICanMessageProducer" />
	/// <seealso cref="ICanMessageProducer" />
	public abstract class CanBase : IDisposable, ICanMessageProducer, ICanMessageConsumer
	{
		/// <summary>
		/// If a derived class is NOT able to dispose managed objects that it uses during an AppDomain
		/// unload process, and it can NOT shortcut object disposal (e.g. references might have already
		/// been released), it makes sense to immediately dispose all objects. If they are needed later
		/// on, the process can become unpredictable (e.g. exceptions might arise that are hard to
		/// track).
		/// 
		/// 1) General suggestion: Dispose objects always before an AppDomain gets unloaded and
		/// override this property to cause IsDisposed to fire immediately.
		/// 
		/// 2) Derived classes always need their own backing field.
		/// </summary>
		private bool _IsDisposed;

		/// <summary>
		/// Synchronize object for _DisposedSyncToken.
		/// </summary>
		private readonly object _SyncRoot = new object();

		/// <summary>
		/// Default ctor
		/// </summary>
		protected CanBase()
		{
			// Both directions start enabled, so a new instance receives and sends until a caller
			// switches RxEnabled or TxEnabled off.
			RxEnabled = true;
			TxEnabled = true;
		}

		/// <summary>
		/// Runs only if Dispose() was never called on this instance. It passes false, so overrides
		/// must not touch other managed objects on this path.
		/// </summary>
		~CanBase()
		{
			Dispose(false);
		}

		/// <summary>
		/// Releases all resources. No reliance should be placed on Dispose() getting called.
		/// </summary>
		public void Dispose()
		{
			// Finalization is suppressed before cleanup runs. After Dispose() has been entered,
			// the finalizer never starts a second pass over this object.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// Event gets fired when the instance has been disposed.
		/// </summary>
		/// <seealso cref="OnDisposed" />
		/// <seealso cref="OnDisposed" />
		public event EventHandler Disposed;

		/// <summary>
		/// Indicates whether the instance has been disposed.<br />
		/// Returns <c>true</c> after OnDisposed was called.
		/// </summary>
		/// <remarks>
		/// <para>Read only, locked forward only reference.</para>
		/// <para>A derived class may want to throw a <see cref="ObjectDisposedException" /> in the set accessor, when properties are changed.</para>
		/// </remarks>
		/// <example>
		/// <code>
		/// set
		/// {
		///		if (value == _IsDisposed) return;
		///		if (IsDisposed && (false == value)) throw new ObjectDisposedException(ToString());
		///		_IsDisposed = value;
		///		if (_IsDisposed) OnDispose();
		/// }
		/// </code>
		/// </example>
		public bool IsDisposed
		{
			get { return _IsDisposed; }
			private set
			{
				// Only a real change of the flag raises Disposed, so setting true a second time
				// raises nothing.
				if (value != _IsDisposed)
				{
					_IsDisposed = value;
					// Handlers of Disposed run inside this setter and already see IsDisposed as
					// true.
					OnDisposed(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Raised when this instance is about to dispose. When handling this event, <see cref="IsDisposed" /> might still return <c>false</c>.
		/// </summary>
		public bool IsDisposing { get; private set; }

		/// <summary>
		/// Raises the <see cref="Disposed" /> event.
		/// </summary>
		/// <param name="e">Empty event args</param>
		protected virtual void OnDisposed(EventArgs e)
		{
			// Copying the delegate to a local keeps a handler that is removed on another thread
			// from leaving null between the check and the call.
			EventHandler disposed = Disposed;
			if (disposed != null) disposed(this, e);
		}

		/// <summary>
		/// Checks if this instance has been disposed.
		/// </summary>
		/// <param name="throwException">
		/// If true a <see cref="ObjectDisposedException" /> will be thrown. Otherwise false is returned.
		/// </param>
		/// <returns>
		/// Returns a true if instance is not disposed. Otherwise and exception will be thrown (if parameter throwException was true) or false will be returned (if parameter was false).
		/// </returns>
		/// <exception cref="ObjectDisposedException">If this instance was disposed and throwException = true.</exception>
		protected virtual bool AssertNotDisposed(bool throwException = true)
		{
			bool flag = IsDisposed;
			// With throwException false, a disposed instance returns false instead of throwing.
			if (flag && throwException) throw new ObjectDisposedException(ToString());
			return !flag;
		}

		/// <summary>
		/// OnDispose() drops references to unmanaged resources. If this method is overridden to
		/// dispose managed objects, do this only if disposing = true. Don't release managed instances
		/// here if this instance will remain usable at a later time!
		/// </summary>
		/// <remarks>
		/// <para>Execution is guaranteed only if disposing = true.</para> 
		/// <para>A derived class needs to call its base classes implementation last, since <see cref="IsDisposing" /> and <see cref="IsDisposed" /> are set in this method.</para>
		/// </remarks>
		/// <param name="disposing">If true OnDispose() is called deterministically by Dispose()</param>
		protected virtual void Dispose(bool disposing)
		{
			// The first check skips the lock on repeated calls. The second check, made under the
			// lock, lets only one caller set IsDisposing and go on to the cleanup.
			if (IsDisposing || IsDisposed) return;
			lock (_SyncRoot)
			{
				if (IsDisposing || IsDisposed) return;
				IsDisposing = true;
			}
			try
			{

			}
			finally
			{
				// Placed in finally so the instance always ends up disposed, and Disposed fires,
				// even if the cleanup in the try block throws.
				IsDisposing = false;
				IsDisposed = true;
			}
		}

		#region Implementation of ICanMessageConsumer

		/// <summary>
		/// Allows this consumer to get CAN messages or not.
		/// </summary>
		public virtual bool RxEnabled { get; set; }

		#endregion

		#region Implementation of ICanMessageProducer

		/// <summary>
		/// Allows this producer to send CAN messages or not.
		/// </summary>
		public virtual bool TxEnabled { get; set; }

		/// <summary>
		/// Occurs when a CAN message could not be processed.
		/// </summary>
		public event CanMessageFaultedEventHandler CanMessageFaulted;

		/// <summary>
		/// Raises the <see cref="E:CanMessageFaulted" /> event.
		/// </summary>
		/// <param name="e">The <see cref="Evvovik.Can.CanMessageFaultedEventArgs" /> instance containing the event data.</param>
		protected virtual void OnCanMessageFaulted(CanMessageFaultedEventArgs e)
		{
			CanMessageFaultedEventHandler h = CanMessageFaulted;
			if (h != null) h(this, e);
		}

		#endregion

		#region Implementation of ICanMessageConsumer

		/// <summary>
		/// Occurs when a CAN message has been received.
		/// </summary>
		public event CanMessageEventHandler CanMessage;

		/// <summary>
		/// Raises the <see cref="E:CanMessage" /> event.
		/// </summary>
		/// <param name="e">The <see cref="CanMessageEventArgs" /> instance containing the event data.</param>
		protected virtual void OnCanMessage(CanMessageEventArgs e)
		{
			// While RxEnabled is false, incoming messages are dropped here before any subscriber
			// sees them.
			if (false == RxEnabled) return;
			CanMessageEventHandler canMessage = CanMessage;
			if (null != canMessage)
			{
				try
				{
					// erst hier optimieren, wenn es bei OnCanMessage Performance im sub-ms-Bereich wirklich braucht, ms reicht vorerst aus
					System.Delegate[] eventSubscribers = canMessage.GetInvocationList();
					// Handlers receive this instance as sender, not the sender that delivered the
					// message.
					CanMessageHelper.Invoke(eventSubscribers, new object[] { this, e });
				}
				catch (Exception ex)
				{
					// A handler exception never reaches the caller of OnCanMessage. It is logged
					// at Debug level and then reported through CanMessageFaulted.
					Log.Log(this, AppLogEntryType.Debug, () => "Error in CanMessage event handler. Reason: " + ex);
					// Exceptions from CanMessageFaulted handlers are swallowed, so reporting a
					// fault cannot break the receive path.
					try
					{
						OnCanMessageFaulted(new CanMessageFaultedEventArgs(e.CanMessage, ex));
					}
					catch
					{
					}
				}
			}
		}

		/// <summary>
		/// Internal method to process a Can message.
		/// </summary>
		/// <param name="canMessage">The Can message.</param>
		public virtual void ProcessCanMessage(CanMessage canMessage)
		{
			// The sender is null when a message enters through this method rather than through an
			// event.
			HandleCanMessage(null, new CanMessageEventArgs(canMessage));
		}

		/// <summary>
		/// Message handler, is used in combination with events.<br />
		/// Used as inverse notifier in: CAN Msg -> OnCanMessage -> HandleCanMessage.
		/// </summary>
		/// <param name="sender">From sender</param>
		/// <param name="e">CAN message args</param>
		public abstract void HandleCanMessage(object sender, CanMessageEventArgs e);

		#endregion == ICanMessageConsumer ==

		#region == ICanConnection ==

		/// <summary>
		/// Occurs when the receiver is connected.
		/// </summary>
		public event EventHandler Connected;

		/// <summary>
		/// Raises the <see cref="E:Connected" /> event.
		/// </summary>
		/// <seealso cref="Connected" />
		protected virtual void OnConnected()
		{
			var eh = Connected;
			if (null != eh) eh(this, EventArgs.Empty);
		}

		/// <summary>
		/// Indicates whether the connection is established.
		/// </summary>
		public abstract bool IsConnected { get; }

		/// <summary>
		/// Occurs when the receiver was disconnected.
		/// </summary>
		public event EventHandler Disconnected;

		/// <summary>
		/// Raises the <see cref="E:Disconnected" /> event.
		/// </summary>
		/// <seealso cref="Disconnected" />
		protected virtual void OnDisconnected()
		{
			var eh = Disconnected;
			if (null != eh) eh(this, EventArgs.Empty);
		}

		#endregion

		/// <summary>
		/// The logger instance.
		/// </summary>
		protected internal static readonly IAppLog Log = AppLogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
