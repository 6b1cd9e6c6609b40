/*
 * Opens a WCF host on demand: turning IsEnabled on asks CreateService subscribers for a fresh host
 * instance, opens it and raises ServiceStarted. If opening fails, the instance is aborted, one
 * delayed retry is queued on the thread pool and the original exception is rethrown to the caller.
 * Turning IsEnabled off signals AbortEvent, which cancels a retry still waiting out Interval.
 */
using System;
using System.Reflection;
using System.Threading;
using Evvovik.Diagnostics;
namespace Evvovik.SivisionConnect.Server.Wcf
{
    /// <summary>
    /// WCF Service Starter
    /// Starts the service as soon as an instance can be provided
    /// </summary>
    internal class ServiceStarter<T,TEnvironment,TCallback> : IServiceStarter where T : ServiceHost<TEnvironment,TCallback>
    {
        #region Fields
        internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Auto-reset, so one Set releases one wait; a Set with no retry waiting stays signalled
        /// and makes the next retry's wait return at once, which skips that retry.
        /// </summary>
        protected readonly AutoResetEvent AbortEvent = new AutoResetEvent(false);
        #endregion


        #region Properties
        public virtual string ServiceName { get; protected set; }
        public virtual TimeSpan Interval { get; set; }
        public virtual bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                // Only a real change acts, so setting true twice starts the host once. Enabling
                // runs Start synchronously on the caller's thread, so its exceptions surface from
                // this setter.
                if (value != _IsEnabled)
                {
                    _IsEnabled = value;
                    if (value)
                        Start();
                    else
                        AbortEvent.Set();
                }
            }
        }
        #endregion
        private bool _IsEnabled;

        #region CreateService
        /// <summary>
        /// Signal creation of a service instance
        /// </summary>
        public event EventHandler<CreateServiceEventArgs<T>> CreateService;

        /// <summary>
        /// Fires the CreateService event
        /// </summary>
        /// <param name="e">Service creation argumets</param>
        protected virtual void OnCreateService(CreateServiceEventArgs<T> e)
        {
            // Copied to a local so a handler removed between the check and the call cannot cause a
            // null invocation. With several handlers, the last one to set Instance wins.
            EventHandler<CreateServiceEventArgs<T>> handler = CreateService;
            if (handler != null) handler(this, e);
        }
        #endregion


        #region ServiceStarted
        public event EventHandler<ServiceStartedEventArgs<T>> ServiceStarted;
        #endregion


        #region Constructors
        public ServiceStarter(string serviceName)
        {
            ServiceName = serviceName;
            Interval = TimeSpan.FromMilliseconds(500);
        }
        #endregion


        #region ServiceStarted
        /// <summary>
        /// Fires the ServiceStarted event
        /// </summary>
        /// <param name="e">Service started argumets</param>
        protected virtual void OnServiceStarted(ServiceStartedEventArgs<T> e)
        {
            EventHandler<ServiceStartedEventArgs<T>> handler = ServiceStarted;
            if (handler != null) handler(this, e);
        }
        #endregion


        protected virtual void Start()
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Debug, () => "Creating service instance");
            var createArgs = new CreateServiceEventArgs<T>();
            OnCreateService(createArgs);
            AppLogHelper.Log(Log, this, AppLogEntryType.Debug, () => createArgs.Instance != null ? "Service instance created" : "Error creating service instance");
            // Without an instance there is nothing to open, so this case throws at once and queues
            // no retry.
            if (createArgs.Instance == null)
                throw new ArgumentNullException("Instance");
            try
            {
                AppLogHelper.Log(Log, this, AppLogEntryType.Info, () => "Opening " + ServiceName + " on " + createArgs.Instance.EndpointAddress);
                // ServiceStarted is raised only after Open returns, so subscribers always receive
                // an opened host.
                createArgs.Instance.Open();
                OnServiceStarted(new ServiceStartedEventArgs<T>(createArgs.Instance));
                AppLogHelper.Log(Log, this, AppLogEntryType.Info, () => ServiceName + " Opened" );
            }
            catch (Exception ex)
            {
                AppLogHelper.Log(Log, this, AppLogEntryType.Warning, () => "Error opening " + ServiceName + ". Reason: " + ex);
                // Abort releases the failed host without waiting. The retry asks for a new
                // instance because a WCF communication object that has been aborted cannot be
                // opened again.
                createArgs.Instance.Abort();

                // if an error occurs, wait for timeout and retry (e.g. IIS is not yet up and running)               
                ThreadPool.QueueUserWorkItem(state =>
                {
                    // WaitOne returns false when Interval elapses, so the retry goes ahead only on
                    // timeout while still enabled. With the 500 ms default, disabling within that
                    // time sets AbortEvent and skips the retry.
                    if (!AbortEvent.WaitOne(Interval) && IsEnabled) // Abort if disabled in the meantime
                    {
                        AppLogHelper.Log(Log, this, AppLogEntryType.Debug, () => "Creating service instance");
                        // Reassigns the captured variable, so the retry works on its own new
                        // instance.
                        createArgs = new CreateServiceEventArgs<T>();
                        OnCreateService(createArgs);
                        AppLogHelper.Log(Log, this, AppLogEntryType.Debug, () => createArgs.Instance != null ? "Service instance created" : "Error creating service instance");
                        if (createArgs.Instance != null)
                        {
                            try
                            {
                                AppLogHelper.Log(Log, this, AppLogEntryType.Info, () => "Opening " + ServiceName + " on " + createArgs.Instance.EndpointAddress);
                                createArgs.Instance.Open();
                                OnServiceStarted(new ServiceStartedEventArgs<T>(createArgs.Instance));
                                AppLogHelper.Log(Log, this, AppLogEntryType.Info, () => ServiceName + " Opened");
                            }
                            catch (Exception ex2)
                            {
                                // A second failure is only logged and aborted; no further retry is
                                // queued and nothing is thrown, since no caller waits on this
                                // thread-pool item.
                                AppLogHelper.Log(Log, this, AppLogEntryType.Debug, () => "Error opening " + ServiceName + "Reason: " + ex2);
                                createArgs.Instance.Abort();
                            }
                        }
                    }
                });
                // Rethrows the first open failure to whoever set IsEnabled, while the queued retry
                // runs independently.
                throw;
            }
        }


        public override string ToString()
        {
            return ServiceName;
        }
    }




    /// <summary>
    /// A CreateService handler fills this in, and Start reads Instance after all handlers have run.
    /// </summary>
    public class CreateServiceEventArgs<T> : EventArgs
    {
        public CreateServiceEventArgs() { }
        public T Instance { get; set; }
    }


    /// <summary>
    /// Carries the opened host to ServiceStarted subscribers; Instance is fixed at construction.
    /// </summary>
    public class ServiceStartedEventArgs<T> : EventArgs
    {
        public ServiceStartedEventArgs(T instance)
        {
            Instance = instance;
        }
        public T Instance { get; private set; }
    }
}
