using Evvovik.SivisionConnect.Management;
using System;
using System.Diagnostics;
using System.ServiceModel;

namespace Evvovik.SivisionConnect.Client.Management
{
	using Evvovik.SivisionConnect.Camera;
	using Evvovik.SivisionConnect.Client.Diagnostics;

	/// <summary>
	/// Multiple concurrency means callbacks can run in parallel on WCF threads, so subscribers must
	/// do their own locking and marshal to the UI thread themselves.
	/// </summary>
	[  CallbackBehavior
	(   ConcurrencyMode = ConcurrencyMode.Multiple, 
		UseSynchronizationContext = false // When set to true, it will use the current presentation context (say from WPF) to raise the callback. 
                                          // Event handlers by therefore must not be UI statements. Usually this works fine without synchronizing.
	)]
	public class SivisionConnectManagementServiceCallbackHandler : SivisionConnectServiceCallbackHandlerBase, ISivisionConnectManagementServiceCallback, ISivisionConnectManagementServiceCallbackHandler
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SivisionConnectManagementServiceCallbackHandler" /> class.
		/// </summary>
		/// <param name="client">The client.</param>
		public SivisionConnectManagementServiceCallbackHandler(SivisionConnectManagementClient client)
			: base(null, client)
		{
		}

		private static LoggerDelegate _Log;

		/// <summary>
		/// A handler-specific logger overrides the base class logger; setting it to null falls back
		/// to the base one again.
		/// </summary>
		internal static LoggerDelegate Log
		{
			get
			{
				return _Log ?? SivisionConnectServiceCallbackHandlerBase.Log;
			}
			set
			{
				_Log = value;
			}
		}

		/// <summary>
		/// Occurs when the configuration has changed.
		/// </summary>
		public event EventHandler<ConfigurationChangedEventArgs> ConfigurationChanged;

		/// <summary>
		/// Exceptions from subscribers are logged as warnings and not rethrown, so one faulty
		/// handler cannot fault the duplex channel; remaining subscribers in the invocation list
		/// are skipped though.
		/// </summary>
		void ISivisionConnectManagementServiceCallback.ConfigurationChanged(ConfigurationChangedEventArgs e)
		{
			try
			{
				// The message is built in a lambda so the string concatenation only happens if the
				// logger actually writes it.
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Info, () => "Configuration Changed..." + e);
				// Invoke the actual event
				var eventHandler = ConfigurationChanged;
				if (eventHandler != null)
					eventHandler(this.Sender, e);
			}
			catch (Exception exception)
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Error in ConfigurationChanged handler: " + exception);
			}
		}

		/// <summary>
		/// Occurs when a connection to a server or servers is established or when a connection to a server has been lost.
		/// </summary>
		public event EventHandler<ServerConnectionStateChangedEventArgs> ServerConnectionStateChanged;

		/// <summary>
		/// Same pattern as ConfigurationChanged: handler exceptions are logged and swallowed so the
		/// channel stays usable.
		/// </summary>
		void ISivisionConnectManagementServiceCallback.ServerConnectionStateChanged(ServerConnectionStateChangedEventArgs e)
		{
			try
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Info, () => "Server Connection State Changed..." + e);
				// Invoke the actual event
				var eventHandler = ServerConnectionStateChanged;
				if (eventHandler != null)
					eventHandler(this.Sender, e);
			}
			catch (Exception exception)
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Error in ServerConnectionStateChanged handler: " + exception);
			}
		}

		/// <summary>
		/// Occurs when the camera clients have changed.
		/// </summary>
		public event EventHandler<EventArgs> CameraClientsChanged;

		/// <summary>
		/// Same pattern as ConfigurationChanged: handler exceptions are logged and swallowed so the
		/// channel stays usable.
		/// </summary>
		void ISivisionConnectManagementServiceCallback.CameraClientsChanged(EventArgs e)
		{
			try
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Info, () => "Camera Clients Changed..." + e);
				// Invoke the actual event
				var eventHandler = CameraClientsChanged;
				if (eventHandler != null)
					eventHandler(this.Sender, e);
			}
			catch (Exception exception)
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Error in CameraClientsChanged handler: " + exception);
			}
		}

		/// <summary>
		/// Occurs when the mount state has changed.
		/// </summary>
		public event EventHandler<MountStateChangedEventArgs> MountStateChanged;

		/// <summary>
		/// Same pattern as ConfigurationChanged: handler exceptions are logged and swallowed so the
		/// channel stays usable.
		/// </summary>
		void ISivisionConnectManagementServiceCallback.MountStateChanged(MountStateChangedEventArgs e)
		{
			try
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Info, () => "Mount State Changed..." + e);
				// Invoke the actual event
				var eventHandler = MountStateChanged;
				if (eventHandler != null)
					eventHandler(this.Sender, e);
			}
			catch (Exception exception)
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Error in MountStateChanged handler: " + exception);
			}
		}

		/// <summary>
		/// Occurs when the device information has changed.
		/// </summary>
		public event EventHandler<DeviceInformationChangedEventArgs> DeviceInformationChanged;

		/// <summary>
		/// Same pattern as ConfigurationChanged: handler exceptions are logged and swallowed so the
		/// channel stays usable.
		/// </summary>
		void ISivisionConnectManagementServiceCallback.DeviceInformationChanged(DeviceInformationChangedEventArgs e)
		{
			try
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Info, () => "Device Information Changed..." + e);
				// Invoke the actual event
				var eventHandler = DeviceInformationChanged;
				// Events are raised with Sender rather than this, so subscribers see the sender
				// held by the base class, not this callback handler.
				if (eventHandler != null)
					eventHandler(this.Sender, e);
			}
			catch (Exception exception)
			{
				LoggerDelegateHelper.Log(Log, this, TraceLevel.Warning, () => "Error in DeviceInformationChanged handler: " + exception);
			}
		}
	}
}
