/*
 * Builds and owns the CAN-over-IP client stack for a composite object model and keeps it in step
 * with a configuration element. The constructor resolves a model factory and a model, with
 * fallbacks, wraps them in a WiredCanoIPClient, and then attaches the TCP, PCAN and UDP transports
 * the configuration allows. Later property changes on that same configuration element re-run the
 * matching Initialize method or start a serialized reconnect to a new dental unit address. CAN
 * transmission is enabled only while the current TCP client reports Connected. Dispose detaches
 * and releases all of these transports, and it runs once.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Can;
using Evvovik.Diagnostics;
using Evvovik.DentalUnitControl.CanDatObj;
using Evvovik.DentalUnitControl.Pcan;
using Evvovik.Net.TcpIp;
using Evvovik.DentalUnitControl.CanoIP.Configuration;
using Evvovik.Net.Udp;

namespace Evvovik.DentalUnitControl.CanoIP
{
	public class CompositeObjModelProvider : IDisposable, INotifyApplicationEvent
	{
		/// <summary>
		/// Guards ChangeTcpIpAddressAsyncTask so that address changes run one at a time.
		/// </summary>
		internal readonly object SyncRoot = new object();

		protected internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly ObservableCollection<IApplicationEvent> _Events = new ObservableCollection<IApplicationEvent>();

		/// <summary>
		/// Holds the last reconnect task, so the next address change can wait for it before
		/// starting its own.
		/// </summary>
		private Task ChangeTcpIpAddressAsyncTask;

		private WiredCanoIPClient _WiredCanoIPClient;

		private Pcan.Can _Can;

		private ICompositeObjModel _CompositeObjModel;

		public CompositeObjModelProvider()
			: this(new CompositeObjModelProviderConfigurationElement())
		{
		}

		public CompositeObjModelProvider(CompositeObjModelProviderConfigurationElement configurationElement)
			: this(configurationElement, null)
		{
		}

		public CompositeObjModelProvider(CompositeObjModelProviderConfigurationElement configurationElement, ICompositeObjModelFactory factory = null)
		{
			if (object.ReferenceEquals(configurationElement, null))
			{
				throw new ArgumentNullException("configurationElement");
			}
			ConfigurationElement = configurationElement;
			AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Initializing. Configuration: " + configurationElement);
			try
			{
				// Picks the factory in this order: the argument, then the type named in the
				// configuration (created through Activator), then the default factory. A bad or
				// unloadable type name lands in the catch below and falls back to the default
				// factory.
				factory = factory ?? ((!string.IsNullOrWhiteSpace(configurationElement.InitialFactoryTypeName)) ? ((ICompositeObjModelFactory)Activator.CreateInstance(Type.GetType(configurationElement.InitialFactoryTypeName))) : CompositeObjModelFactory.Default);
			}
			catch (Exception e)
			{
				AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error initializing composite object model factory '" + configurationElement.InitialFactoryTypeName + "'. Reason: " + e + Environment.NewLine + " Falling back to default factory.");
				factory = CompositeObjModelFactory.Default;
			}
			ICompositeObjModel compositeObjModel;
			try
			{
				// A non-blank signature is parsed into an object definition; otherwise the model
				// is created by configuration name. Any failure falls back to creating the model
				// by name.
				compositeObjModel = ((!string.IsNullOrWhiteSpace(configurationElement.InitialModelSignature)) ? factory.CreateCompositeObjModel(ObjDefinitionAttribute.Parse(configurationElement.InitialModelSignature)) : factory.CreateCompositeObjModel(configurationElement.Name));
			}
			catch (Exception e2)
			{
				AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error initializing composite object model '" + configurationElement.InitialModelSignature + "'. Reason: " + e2 + Environment.NewLine + " Falling back to default model.");
				compositeObjModel = factory.CreateCompositeObjModel(configurationElement.Name);
			}
			// CAN transmission starts disabled and is switched on only by
			// TcpIpClient_ConnectionStateChanged once a TCP connection is up.
			WiredCanoIPClient client = new WiredCanoIPClient(compositeObjModel, Events)
			{
				Name = configurationElement.Name,
				Modes = WiredCanoIPClientModes.Default,
				CompositeObjModelFactory = factory,
				CanoIPClient = new CanoIP
				{
					CanTxEnabled = false
				}
			};
			WiredCanoIPClient = client;
			CompositeObjModel = client.CompositeObjModel;
			// Transports are attached only after WiredCanoIPClient is assigned, because each
			// Initialize method reads it.
			InitializeTcpIpClient(configurationElement);
			InitializeCan(configurationElement);
			InitializeUdpClient(configurationElement);
			configurationElement.PropertyChanged += ConfigurationElement_PropertyChanged;
			// Syncs CompositeObjModel once from the created model before subscribing, so every
			// later model swap by the client is mirrored here.
			Client_CompositeObjModelChanged(client, new CompositeObjModelChangedEventArgs(compositeObjModel));
			client.CompositeObjModelChanged += Client_CompositeObjModelChanged;
			AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Initialized.");
		}

		~CompositeObjModelProvider()
		{
			Dispose(false);
		}

		public virtual void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public bool IsDisposing { get; private set; }

		public bool IsDisposed { get; private set; }

		/// <summary>
		/// Returns true while the instance is not yet disposed. It throws only when the instance is
		/// disposed and throwException is true. During Dispose, IsDisposed is still false, so the
		/// guarded getters keep working.
		/// </summary>
		protected bool AssertNotDisposed(bool throwException = true)
		{
			if (IsDisposed && throwException)
			{
				throw new ObjectDisposedException(ToString());
			}
			return !IsDisposed;
		}

		protected virtual void Dispose(bool disposing)
		{
			// Makes repeated or re-entrant calls no-ops; the finally block sets IsDisposed even
			// when a step throws.
			if (IsDisposing || IsDisposed)
			{
				return;
			}
			try
			{
				AppLogHelper.Log(Log, this, AppLogEntryType.Verbose, () => "Disposing");
				// References are captured before the fields are cleared, so the transports can be
				// released after being detached. Closing TCP is started and not awaited.
				IsDisposing = true;
				ITcpIpClient tcpIpClient = TcpIpClient;
				IUdpClient udpClient = UdpClient;
				WiredCanoIPClient wiredCanoIPClient = WiredCanoIPClient;
				Pcan.Can can = Can;
				Can = null;
				wiredCanoIPClient?.Dispose();
				WiredCanoIPClient = null;
				tcpIpClient?.CloseAsync();
				(udpClient as IDisposable)?.Dispose();
				can?.Dispose();
			}
			catch (Exception e)
			{
				AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error disposing instance. Reason: " + e);
			}
			finally
			{
				IsDisposing = false;
				IsDisposed = true;
			}
		}

		public CompositeObjModelProviderConfigurationElement ConfigurationElement { get; private set; }

		/// <summary>
		/// Reacts only to changes raised by the element this instance holds. Errors are logged and
		/// not rethrown, so a bad setting does not break the caller that changed the property.
		/// </summary>
		private void ConfigurationElement_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!IsDisposing && !IsDisposed)
			{
				CompositeObjModelProviderConfigurationElement configurationElement = ConfigurationElement;
				if (object.ReferenceEquals(configurationElement, sender))
				{
					AppLogHelper.Log(Log, this, AppLogEntryType.Verbose, () => "Setting '" + e.PropertyName + "' changed.");
					try
					{
						switch (e.PropertyName)
						{
						case "Name":
							WiredCanoIPClient.Name = configurationElement.Name;
							break;
						case "AllowCanoIP":
							InitializeTcpIpClient(configurationElement);
							break;
						case "AllowPcan":
							InitializeCan(configurationElement);
							break;
						case "UdpPort":
							InitializeUdpClient(configurationElement);
							break;
						case "DentalUnitIpAddressString":
							// Under the lock, the previous reconnect is awaited (its exception
							// ignored) before a new one is created. For example, two quick address
							// edits run close-then-open strictly one after the other.
							lock (SyncRoot)
							{
								Task changeTcpIpAddressAsyncTask = ChangeTcpIpAddressAsyncTask;
								if (changeTcpIpAddressAsyncTask != null)
								{
									try
									{
										changeTcpIpAddressAsyncTask.Wait();
									}
									catch
									{
									}
								}
								if (!IsDisposing && !IsDisposed)
								{
									changeTcpIpAddressAsyncTask = ChangeTcpIpAddressAsync(configurationElement);
									// The continuation is attached and the field stored before
									// Start, so the logging and the next change's Wait both see
									// this task.
									changeTcpIpAddressAsyncTask.ContinueWith(delegate(Task t)
									{
										if (t.Exception != null)
										{
											AppLogHelper.Log(Log, this, AppLogEntryType.Error, () => "Error changing dental unit ip address to " + configurationElement.DentalUnitIpAddressString + ". Reason: " + t.Exception.InnerException);
										}
										else
										{
											AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Dental unit ip address changed to " + configurationElement.DentalUnitIpAddressString + ".");
										}
									});
									ChangeTcpIpAddressAsyncTask = changeTcpIpAddressAsyncTask;
									changeTcpIpAddressAsyncTask.Start();
								}
							}
							break;
						default:
							// Any other setting has no live handler and is only logged.
							AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Change to setting '" + e.PropertyName + "' required application restart to become effective");
							break;
						}
						AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Changed setting '" + e.PropertyName + "' handled.");
					}
					catch (Exception e2)
					{
						AppLogHelper.Log(Log, this, AppLogEntryType.Error, () => "Error handling changed setting '" + e.PropertyName + "'. Reason: " + e2);
					}
				}
			}
		}

		/// <summary>
		/// Forwards subscriptions to the wrapped client; this throws once the provider is disposed,
		/// because the getter asserts.
		/// </summary>
		public event AuthClientCredentialsEventHandler Credentials
		{
			add
			{
				WiredCanoIPClient.Credentials += value;
			}
			remove
			{
				WiredCanoIPClient.Credentials -= value;
			}
		}

		public WiredCanoIPClient WiredCanoIPClient
		{
			get
			{
				AssertNotDisposed(true);
				return _WiredCanoIPClient;
			}
			private set
			{
				_WiredCanoIPClient = value;
			}
		}

		/// <summary>
		/// Returns null once the wrapped client is cleared or disposed, for example partway through
		/// Dispose.
		/// </summary>
		protected internal ITcpIpClient TcpIpClient
		{
			get
			{
				if (WiredCanoIPClient == null || WiredCanoIPClient.IsDisposed)
				{
					return null;
				}
				return WiredCanoIPClient.TcpIpClient;
			}
		}

		protected internal IUdpClient UdpClient
		{
			get
			{
				if (WiredCanoIPClient == null || WiredCanoIPClient.IsDisposed)
				{
					return null;
				}
				return WiredCanoIPClient.UdpClient;
			}
		}

		public Pcan.Can Can
		{
			get
			{
				AssertNotDisposed(true);
				return _Can;
			}
			private set
			{
				_Can = value;
			}
		}

		private void _Can_CanMessageFaulted(object sender, CanMessageFaultedEventArgs e)
		{
			Events.Synchronized(delegate(ObservableCollection<IApplicationEvent> events)
			{
				events.Add(new ApplicationEvent(sender, EventLogEntryType.Warning, e, "Rx " + e.CanMessage));
			});
		}

		public ICompositeObjModel CompositeObjModel
		{
			get
			{
				return _CompositeObjModel;
			}
			private set
			{
				_CompositeObjModel = value;
			}
		}

		public event CompositeObjModelChangedEventHandler CompositeObjModelChanged;

		protected virtual void OnCompositeObjModelChanged(CompositeObjModelChangedEventArgs e)
		{
			CompositeObjModelChangedEventHandler compositeObjModelChanged = this.CompositeObjModelChanged;
			if (compositeObjModelChanged != null)
			{
				compositeObjModelChanged(this, e);
			}
		}

		private void Client_CompositeObjModelChanged(object sender, CompositeObjModelChangedEventArgs e)
		{
			CompositeObjModel = e.CompositeObjModel;
		}

		/// <summary>
		/// Ignores events from any client other than the current one, such as a client that was
		/// just detached. CanTxEnabled becomes true only for the Connected state.
		/// </summary>
		private void TcpIpClient_ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
		{
			if (!IsDisposed)
			{
				TcpIpClient tcpIpClient = sender as TcpIpClient;
				if (object.ReferenceEquals(tcpIpClient, TcpIpClient))
				{
					CanoIP canoIP = WiredCanoIPClient.CanoIPClient as CanoIP;
					if (canoIP != null)
					{
						canoIP.CanTxEnabled = tcpIpClient != null && tcpIpClient.ConnectionState == EndpointConnectionState.Connected;
					}
				}
			}
		}

		/// <summary>
		/// Idempotent: enabling while a client exists, or disabling while none exists, changes
		/// nothing. A malformed address makes IPAddress.Parse throw before the try, so the caller's
		/// catch handles it. A blank address creates the client without opening it.
		/// </summary>
		private void InitializeTcpIpClient(CompositeObjModelProviderConfigurationElement configurationElement)
		{
			ITcpIpClient tcpIpClient = TcpIpClient;
			if (configurationElement.AllowCanoIP)
			{
				if (object.ReferenceEquals(tcpIpClient, null))
				{
					IPAddress iPAddress = (string.IsNullOrWhiteSpace(configurationElement.DentalUnitIpAddressString) ? null : IPAddress.Parse(configurationElement.DentalUnitIpAddressString));
					tcpIpClient = new AlternatingPortTcpIpClient(DucpServicePort.CanoIP, "SivisionConnectCanoIpService");
					tcpIpClient.ConnectionStateChanged += TcpIpClient_ConnectionStateChanged;
					WiredCanoIPClient wiredCanoIPClient = WiredCanoIPClient;
					if (wiredCanoIPClient != null)
					{
						wiredCanoIPClient.TcpIpClient = tcpIpClient;
					}
					try
					{
						if (iPAddress != null)
						{
							tcpIpClient.OpenAsync(iPAddress);
						}
					}
					catch (Exception e)
					{
						AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error connecting to " + iPAddress + ". Reason: " + e);
					}
				}
			}
			else if (!object.ReferenceEquals(tcpIpClient, null))
			{
				// The handler is removed and the client detached before closing, so the close does
				// not toggle CanTxEnabled.
				tcpIpClient.ConnectionStateChanged -= TcpIpClient_ConnectionStateChanged;
				WiredCanoIPClient wiredCanoIPClient2 = WiredCanoIPClient;
				if (wiredCanoIPClient2 != null)
				{
					wiredCanoIPClient2.TcpIpClient = null;
				}
				tcpIpClient.CloseAsync();
			}
		}

		private void Can_Connected(object sender, EventArgs e)
		{
			// Clears old events on reconnect, then initializes the model on the thread pool so
			// this handler returns at once. It uses the shared global token, which
			// Can_Disconnected can cancel.
			Events.ClearSynchronized();
			AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Connected to CAN");
			ThreadPool.QueueUserWorkItem(delegate
			{
				try
				{
					ICompositeObjModel compositeObjModel = CompositeObjModel;
					if (compositeObjModel != null)
					{
						AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Initializing model");
						compositeObjModel.Initialize(WiredCanoIPClient.GlobalCts.Token);
					}
				}
				catch (Exception e2)
				{
					AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error initializing model. Reason: " + e2);
				}
			});
		}

		private void Can_Disconnected(object sender, EventArgs e)
		{
			// When CanoIP is not allowed, the global token is cancelled and replaced. Work started
			// with the old token stops, while later work gets a fresh token.
			if (!ConfigurationElement.AllowCanoIP)
			{
				WiredCanoIPClient.GlobalCts.Cancel();
				WiredCanoIPClient.GlobalCts = new CancellationTokenSource();
			}
			Events.ClearSynchronized();
			Events.Synchronized(delegate(ObservableCollection<IApplicationEvent> events)
			{
				events.Add(new ApplicationEvent(this, EventLogEntryType.Warning, "Disconnected from CAN"));
			});
			AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Disconnected from CAN");
		}

		/// <summary>
		/// Creates an adapter only when allowed and absent. On disable, the field is cleared before
		/// disposal, so readers never get a disposed adapter.
		/// </summary>
		private void InitializeCan(CompositeObjModelProviderConfigurationElement configurationElement)
		{
			Pcan.Can can = Can;
			if (configurationElement.AllowPcan)
			{
				if (object.ReferenceEquals(can, null))
				{
					Can = new Pcan.Can();
				}
			}
			else if (!object.ReferenceEquals(can, null))
			{
				Can = null;
				can.Dispose();
			}
		}

		private void InitializeUdpClient(CompositeObjModelProviderConfigurationElement configurationElement)
		{
			// A port of 0 means no UDP client. If the port is unchanged, the existing client is
			// kept. For example, changing from 5000 to 5001 fails the Uri.Port check, so the old
			// client is detached and disposed, then replaced.
			if (configurationElement.UdpPort != 0)
			{
				WiredCanoIPClient wiredCanoIPClient = WiredCanoIPClient;
				IUdpClient udpClient = UdpClient;
				if (!object.ReferenceEquals(udpClient, null) && udpClient.Uri.Port == configurationElement.UdpPort)
				{
					return;
				}
				wiredCanoIPClient.UdpClient = null;
				(udpClient as IDisposable)?.Dispose();
				udpClient = new UdpClient(configurationElement.UdpPort);
				wiredCanoIPClient.UdpClient = udpClient;
			}
			else
			{
				WiredCanoIPClient wiredCanoIPClient2 = WiredCanoIPClient;
				IUdpClient udpClient2 = UdpClient;
				if (!object.ReferenceEquals(udpClient2, null))
				{
					wiredCanoIPClient2.UdpClient = null;
					(udpClient2 as IDisposable)?.Dispose();
				}
			}
		}

		private Task ChangeTcpIpAddressAsync(CompositeObjModelProviderConfigurationElement configurationElement)
		{
			// The address is parsed on the calling thread, so a bad string throws in the
			// property-change handler before any task exists. A blank string means close only,
			// without reopening.
			IPAddress ip = (string.IsNullOrWhiteSpace(configurationElement.DentalUnitIpAddressString) ? null : IPAddress.Parse(configurationElement.DentalUnitIpAddressString));
			// Returned unstarted; the caller starts it after storing it.
			Task task = new Task(delegate
			{
				ITcpIpClient tcpIpClient = TcpIpClient;
				if (!object.ReferenceEquals(tcpIpClient, null))
				{
					AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Changing ip address to " + ip);
					// Starts signalled when the client is already closed, so the wait below
					// returns at once.
					AutoResetEvent closedSignal = new AutoResetEvent(tcpIpClient.ConnectionState == EndpointConnectionState.Closed);
					EventHandler<ConnectionStateChangedEventArgs> value = delegate(object sender, ConnectionStateChangedEventArgs e)
					{
						// The handle checks skip Set when a late Closed event arrives after the
						// signal was disposed below.
						if (e.ConnectionState == EndpointConnectionState.Closed && closedSignal != null && !closedSignal.SafeWaitHandle.IsClosed && !closedSignal.SafeWaitHandle.IsInvalid)
						{
							closedSignal.Set();
						}
					};
					tcpIpClient.ConnectionStateChanged += value;
					if (tcpIpClient.ConnectionState != EndpointConnectionState.Closed)
					{
						AppLogHelper.Log(Log, this, AppLogEntryType.Verbose, () => "Closing current connection...");
						tcpIpClient.CloseAsync();
					}
					else
					{
						closedSignal.Set();
					}
					// Skips the wait while disposing, so shutdown is not blocked by a close that
					// never reports.
					if (!IsDisposing && !IsDisposed)
					{
						closedSignal.WaitOne();
					}
					// Unsubscribe before disposing the signal, so the handler stops receiving
					// events before the handle is released.
					tcpIpClient.ConnectionStateChanged -= value;
					closedSignal.Dispose();
					try
					{
						if (!IsDisposing && !IsDisposed && ip != null)
						{
							AppLogHelper.Log(Log, this, AppLogEntryType.Verbose, () => "Opening new connection...");
							tcpIpClient.OpenAsync(ip);
						}
					}
					catch (Exception e)
					{
						AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error connecting to " + ip + ". Reason: " + e);
					}
				}
			});
			return task;
		}

		/// <summary>
		/// Shared with the wired client since construction; the CAN handlers here add to it and
		/// clear it.
		/// </summary>
		public ObservableCollection<IApplicationEvent> Events
		{
			get
			{
				return _Events;
			}
		}
	}
}
