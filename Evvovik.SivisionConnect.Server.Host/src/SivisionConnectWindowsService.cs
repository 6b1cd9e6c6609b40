/*
 * Runs a SivisionConnectServer as a Windows service. OnStart creates the server if none exists,
 * starts it with the start arguments, logs the loaded assemblies whose names begin with "Evvovik",
 * and raises Started. OnStop stops and disposes the server, clears the field, and raises Stopped
 * whether or not stopping failed. Program calls both methods directly through reflection when
 * running in console mode.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

using Evvovik.Diagnostics;
using Evvovik.SivisionConnect.Server.Configuration;

#endregion

namespace Evvovik.SivisionConnect.Server.Host
{
    public partial class SivisionConnectWindowsService : ServiceBase
    {
        #region Constructors

        public SivisionConnectWindowsService()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Events

        internal event EventHandler Started;
        internal event EventHandler Stopped;

        #region Methods

        /// <summary>
        /// Runs when the service is actually started
        /// </summary>
        protected override void OnStart(String[] args)
        {
            try
            {
                AppLogHelper.Log(Log, this, AppLogEntryType.Info, () => "Starting server");
                AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
                // The handler is removed before it is added, so repeated OnStart calls leave
                // exactly one subscription.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

                // OnStop sets the field to null, so a start after a stop builds a fresh server
                // instead of reusing the disposed one.
                if (server == null)
                {
                    server = new SivisionConnectServer(null);
                }
                server.Start(args);
                // Lists loaded assemblies whose full name starts with "Evvovik", for the start log
                // entry.
                var activatedServices = AppDomain.CurrentDomain.GetAssemblies().Where(assembly => assembly.FullName.StartsWith("Evvovik")).Select(assembly => assembly.FullName);
                AppLogHelper.Log(Log, this, AppLogEntryType.Info, () => "Server started. Activated assemblies:" + Environment.NewLine + AppLogHelper.ToString(activatedServices, Environment.NewLine));
                // The delegate is copied to a local so that an unsubscribe between the null check
                // and the call cannot cause a null invocation.
                var handler = Started;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            catch(Exception ex)
            {
                AppLogHelper.Log(Log, this, AppLogEntryType.Error, () => "Error starting server: " + ex);
                // The exception is rethrown after logging, so Started is not raised and the caller
                // sees the failure.
                throw;
            }
        }

        private void CurrentDomain_UnhandledException(Object sender, UnhandledExceptionEventArgs e)
        {
            var message = "Unhandled exception. IsTerminating=" + e.IsTerminating + ", Reason=" + e.ExceptionObject;

            // The message goes to both the service's event log and the application log, so it is
            // recorded even if the app log is unavailable.
            EventLog.WriteEntry(message, EventLogEntryType.Error);
            Log.WriteEntry(this, AppLogEntryType.Error, message);
        }

        /// <summary>
        /// Runs when the service is actually stopped
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                AppLogHelper.Log(Log, this, AppLogEntryType.Info, () => "Stopping server");

                // If OnStart never created the server, this call throws, and the catch block logs
                // and rethrows.
                server.Stop();
                server.Dispose();
                // Cleared so the next OnStart creates a new instance.
                server = null;

                AppLogHelper.Log(Log, this, AppLogEntryType.Info, () => "Server stopped");
            }
            catch(Exception ex)
            {
                AppLogHelper.Log(Log, this, AppLogEntryType.Error, () => "Error stopping server: " + ex);
                throw;
            }
            finally
            {
                // Placed in finally so that Stopped is raised even when stopping throws.
                var handler = Stopped;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        #endregion Methods 

        #endregion
    }
}
