/*
 * Entry point of the host process: it prepares a console and logging, then acts on the command
 * line. With -start or -stop it only controls the installed "SivisionConnectServer" service
 * through ServiceController and exits. Otherwise it hands the arguments to
 * ServerConfigurationSection.ApplyFromCommandLine and exits if that reports a change. If neither
 * applies, it passes three delegates to WindowsServiceExtensions.RunAsServiceOrConsoleMode, which
 * either runs the service under the service control manager or calls the protected OnStart and
 * OnStop by reflection in console mode. In console mode, Service_Started adds a handler that
 * launches a new copy of the executable on an unhandled exception.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;

using Evvovik.Diagnostics;
using Evvovik.SivisionConnect.Server.Configuration;
using Evvovik.SivisionConnect.Server.Host.Properties;

#endregion

namespace Evvovik.SivisionConnect.Server.Host
{
    static class Program
    {
        internal static IAppLog Log;
        /// <summary>
        /// Set by the delegate that RunAsServiceOrConsoleMode chooses, and read by the
        /// unhandled-exception handler to decide whether to restart.
        /// </summary>
        internal static Boolean RunningAsService
        {
            get;
            private set;
        }

        static void Main(params String[] args)
        {
            // Called first so that _IsNewConsole is already set when RunAsServiceOrConsoleMode
            // runs, and any new console exists before logging starts.
            WindowsServiceExtensions.InitializeConsole();

            Log = AppLogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
            var entryAssembly = Assembly.GetEntryAssembly();
            // A null entry assembly or a missing AssemblyProductAttribute both leave name null,
            // which the next step replaces with the fixed default.
            var name = entryAssembly == null
                ? null
                : entryAssembly.
                    GetCustomAttributes(typeof(AssemblyProductAttribute), true).
                    Cast<AssemblyProductAttribute>().
                    Select(attribute => attribute.Product).
                    FirstOrDefault();

            name = name ?? "Evvovik SIVISION connect Server";
            // The level is assigned before StartLogging so that even the first entries are
            // filtered by the configured level, which defaults to Info.
            AppLogManager.Instance.EntryLevel = Settings.Default.LogLevel;
            AppLogManager.Instance.StartLogging(true, name, null);

            try
            {
                Log.WriteEntry(null, AppLogEntryType.Info, Environment.CommandLine);


                // We do not allow to configure and migrate at the same time
                // and configure will be skipped if migration is required.

                var configure = args.Where(arg => arg.ToLowerInvariant() == "-configure" || arg.ToLowerInvariant() == "-config").Select(arg => true).FirstOrDefault();
                var migrate = args.Where(arg => arg.ToLowerInvariant() == "-migrate").Select(arg => true).FirstOrDefault();
                var startOnly = args.Where(arg => arg.ToLowerInvariant() == "-start").Select(arg => true).FirstOrDefault();
                // Each flag is true when at least one argument matches regardless of case, because
                // Select(arg => true).FirstOrDefault() gives false on an empty match; for example
                // "-STOP" sets stopOnly. configure and migrate are used only to choose the log
                // message below.
                var stopOnly = args.Where(arg => arg.ToLowerInvariant() == "-stop").Select(arg => true).FirstOrDefault();

                if ((startOnly || stopOnly))
                {
                    try
                    {
                        Thread.Sleep(500);
                        using (ServiceController controller = new ServiceController("SivisionConnectServer"))
                        {
                            // The service receives every argument except -start and -stop; for
                            // example "-stop -start -x" restarts the service with { "-x" }.
                            var abortArguments = args.Where(arg => arg.ToLowerInvariant() != "-start" && arg.ToLowerInvariant() != "-stop").ToArray();

                            if (stopOnly)
                            {
                                controller.Stop();
                                if (startOnly)
                                {
                                    // When both switches are given, the code waits for Stopped
                                    // before starting, because ServiceController.Start throws
                                    // while the service is still running or stopping.
                                    controller.WaitForStatus(ServiceControllerStatus.Stopped);
                                }
                            }

                            if (startOnly)
                            {
                                controller.Start(abortArguments);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures here are only logged, and the process still returns without
                        // running the server.
                        AppLogHelper.Log(Log, null, AppLogEntryType.Error, () => "Error controlling service. Reason: " + ex);
                    }
                    return;
                }
                else
                {
                    if (configure || migrate)
                    {
                        Log.WriteEntry(null, AppLogEntryType.Info, (configure ? "Configuring" : "Migrating") + " server from command line");
                    }
                    // A true result means the configuration was changed, so the host ends without
                    // starting the server.
                    if (ServerConfigurationSection.ApplyFromCommandLine(args))
                    {
                        // Configuration changed: abort further execution
                        return;
                    }
                }


                // All three delegates capture this variable, so the console stop delegate depends
                // on the start delegate having assigned it.
                ServiceBase serviceToRun = null;
                WindowsServiceExtensions.RunAsServiceOrConsoleMode
                    (
                        () =>
                        {
                            // Running in service mode
                            RunningAsService = true;
                            serviceToRun = new SivisionConnectWindowsService();
                            (serviceToRun as SivisionConnectWindowsService).Started += Service_Started;
                            // ServiceBase.Run blocks until the service control manager stops the
                            // service.
                            ServiceBase.Run(serviceToRun);
                        },
                        () =>
                        {
                            // Running in console mode
                            RunningAsService = false;
                            // OnStart and OnStop are protected, so console mode reaches them by
                            // reflection; exceptions they throw arrive wrapped in
                            // TargetInvocationException.
                            serviceToRun = new SivisionConnectWindowsService();
                            (serviceToRun as SivisionConnectWindowsService).Started += Service_Started;
                            (serviceToRun.GetType().GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance)).Invoke(serviceToRun, new Object[] { args });
                        },
                        () =>
                        {
                            // No more console available
                            (serviceToRun.GetType().GetMethod("OnStop", BindingFlags.NonPublic | BindingFlags.Instance)).Invoke(serviceToRun, null);
                        },
                        args
                    );
            }
            catch(Exception ex)
            {
                AppLogHelper.Log(Log, null, AppLogEntryType.Error, () => String.Format(CultureInfo.InvariantCulture,
                    "Error running server" + Environment.NewLine +
                    "   Command line: {0}" + Environment.NewLine +
                    "   Reason:{1}", Environment.CommandLine, ex));
                // The error is logged with the full command line, then rethrown so the process
                // still fails.
                throw;
            }
        }

        private static void Service_Started(Object sender, EventArgs e)
        {
            if (!RunningAsService)
            {
                // The handler is added only in console mode and reads RunningAsService when the
                // exception occurs.
                AppDomain.CurrentDomain.UnhandledException += (s, e2) => RestartHost(RunningAsService);
            }
        }

        private static void RestartHost(Boolean asService)
        {
            if (asService)
            {
                // Don't restart when running as service
                return;
            }

            try
            {
                AppLogHelper.Log(Log, null, AppLogEntryType.Info, () => @"Restarting console host...");
                Process current = Process.GetCurrentProcess();
                var fileName = current.MainModule.FileName;

                // A new process is started from the main module's path; RestartHost itself does
                // not end the current process.
                Process.Start(fileName, current.StartInfo.Arguments);
            }
            catch (Exception ex)
            {
                AppLogHelper.Log(Log, null, AppLogEntryType.Error, () => "Error restarting console host. Reason: " + ex);
            }
        }
    }
}
