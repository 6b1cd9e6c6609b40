/*
 * Receives the camera service's callbacks and turns each into a .NET event on the handler. Each
 * callback logs its arguments at Verbose level, then raises the matching event with Sender, the
 * camera client given to the constructor, as the sender. Any exception thrown by a subscriber is
 * caught and logged as a warning rather than returned to WCF. With Reentrant concurrency and no
 * synchronization context, subscribers run on WCF's threads.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using Evvovik.SivisionConnect.Camera;
using Evvovik.SivisionConnect.Client.Diagnostics;

namespace Evvovik.SivisionConnect.Client.Camera
{
	/// <summary>
	/// Implements the WCF callback handler for camera service.
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
	internal class SivisionConnectServiceCameraServiceCallbackHandler : SivisionConnectServiceCallbackHandlerBase, ISivisionConnectCameraServiceCallback, ISivisionConnectCameraServiceCallbackHandler
	{
		/// <summary>
		/// Gets or sets the delegate for general logging output.
		/// </summary>
		/// <value>The log.</value>
		internal static new LoggerDelegate Log { get { return _Log ?? SivisionConnectServiceCallbackHandlerBase.Log; } set { _Log = value; } }
		/// <summary>
		/// Null until set; while it is null, Log falls back to the base class's logger. Because it
		/// is static, a value set here applies to every camera handler.
		/// </summary>
		private static LoggerDelegate _Log;

		#region Ctor
		/// <summary>
		/// Initializes a new instance of the <see cref="SivisionConnectServiceCameraServiceCallbackHandler"/> class.
		/// </summary>
		/// <param name="client">The client.</param>
		public SivisionConnectServiceCameraServiceCallbackHandler(SivisionConnectCameraClient client) : base(null, client) { }
		#endregion
		#region ISivisionConnectCameraServiceCallback

		/// <summary>
		/// Occurs when [device collection changed].
		/// </summary>
		public event EventHandler<EventArgs> DeviceCollectionChanged;

		/// <summary>
		/// Explicitly implemented, so WCF can call it while code holding the class only sees the
		/// event of the same name.
		/// </summary>
		void ISivisionConnectCameraServiceCallback.DeviceCollectionChanged(EventArgs e)
		{
			try
			{
				// The message goes in as a delegate, so the string is built only if the logger
				// invokes it.
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Verbose, () => "Device Collection Changed..." + e);
				// The event field is null when nobody has subscribed.
				if (this.DeviceCollectionChanged != null)
					this.DeviceCollectionChanged(this.Sender, e);
			}
			catch (Exception exception)
			{
				// Keeps a subscriber's exception from reaching the WCF dispatcher that made the
				// callback.
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Error in DeviceCollectionChanged handler: " + exception);
			}
		}

		/// <summary>
		/// Occurs when [mount state changed].
		/// </summary>
		public event EventHandler<MountStateChangedEventArgs> MountStateChanged;

		void ISivisionConnectCameraServiceCallback.MountStateChanged(MountStateChangedEventArgs e)
		{
			try
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Verbose, () => "Mount State Changed..." + e);
				// As with DeviceCollectionChanged, subscribers receive the client, not this
				// handler, as the sender.
				if (this.MountStateChanged != null)
					this.MountStateChanged(this.Sender, e);
			}
			catch (Exception exception)
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Error in MountStateChanged handler: " + exception);
			}
		}

		/// <summary>
		/// Occurs when [operation state changed].
		/// </summary>
		public event EventHandler<OperationStateChangedEventArgs> OperationStateChanged;

		void ISivisionConnectCameraServiceCallback.OperationStateChanged(OperationStateChangedEventArgs e)
		{
			try
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Verbose, () => "Operation State Changed..." + e);
				if (this.OperationStateChanged != null)
					this.OperationStateChanged(this.Sender, e);
			}
			catch (Exception exception)
			{
				// A failing subscriber only produces this warning, and the callback still returns
				// normally.
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Error in OperationStateChanged handler: " + exception);
			}
		}

		/// <summary>
		/// Occurs when [foot controller pressed].
		/// </summary>
		public event EventHandler<FootControllerPressedEventArgs> FootControllerPressed;

		void ISivisionConnectCameraServiceCallback.FootControllerPressed(FootControllerPressedEventArgs e)
		{
			try
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Verbose, () => "Foot Controller Pressed..." + e);
				if (this.FootControllerPressed != null)
					this.FootControllerPressed(this.Sender, e);
			}
			catch (Exception exception)
			{
				// Same handling as the other three callbacks: log, forward to subscribers, then
				// catch and log their errors.
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Error in FootControllerPressed handler: " + exception);
			}
		}
		#endregion
	}
}
