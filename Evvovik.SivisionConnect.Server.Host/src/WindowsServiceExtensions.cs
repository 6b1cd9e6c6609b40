#region Using Directives

using System;
using System.Configuration.Install;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Evvovik.Diagnostics;

#endregion

namespace Evvovik.SivisionConnect.Server.Host
{
    /// <summary>
    /// Lets one executable run under the service control manager or interactively with a console.
    /// </summary>
    static class WindowsServiceExtensions
    {
        #region kernel32

        // Cause the process to create a new console: must be called before using Console class
        [DllImport("kernel32", SetLastError = true)]
        static extern Boolean AllocConsole();

        // Tells the process to use a another console (e.g.: cmd.exe) to attach the the standard I/O streams
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern Boolean AttachConsole(UInt32 dwProcessId);

        // Detaches the process from its console: must be called before the end of the process
        [DllImport("kernel32", SetLastError = true)]
        static extern Boolean FreeConsole();

        private const UInt32 ATTACH_PARENT_PROCESS = UInt32.MaxValue;
        private const Int32 ERROR_ACCESS_DENIED = 5;

        #endregion

        #region Underlying vars

        /// <summary>
        /// Null until InitializeConsole has run. True only when this process allocated its own
        /// console, which FinalizeConsole then frees.
        /// </summary>
        private static Boolean? _IsNewConsole;

        #endregion Underlying Vars
        
        #region Methods
        
        #region Init + Cleanup

        /// <summary>
        /// Initializes the console for libraries that need it.
        /// </summary>
        internal static void InitializeConsole()
        {
            // Under the Visual Studio hosting process ("vshost"), a console is allocated even when
            // the session is not interactive.
            Boolean hasConsole = Environment.UserInteractive ||
                Process.GetCurrentProcess().ProcessName.Contains("vshost");

            // AllocConsole fails when the process already has a console. The flag then stays
            // false, and the console is never freed here.
            _IsNewConsole = hasConsole && AllocConsole();
        }

        /// <summary>
        /// Finalizes the console and cleans up.
        /// </summary>
        internal static void FinalizeConsole()
        {
            if (_IsNewConsole != null && _IsNewConsole.HasValue && _IsNewConsole.Value)
            {
                FreeConsole();
            }
        }

        #endregion

        #region RunAsServiceOrNot
        
        public static void RunAsServiceOrConsoleMode(Action serviceAction, Action consoleStartAction, Action consoleStopAction, String[] args)
        {
            // A non-interactive session is treated as a start by the service control manager.
            if (!Environment.UserInteractive)
            {
                // We are running as a service and not in console mode: Run service action
                AppLogHelper.Log(Program.Log, null, AppLogEntryType.Info, () => "Running as service");
                serviceAction();
                return;
            }

            // Program.Main initializes the console first. This covers other callers that did not.
            if (_IsNewConsole == null)
            {
                // Not yet initialized: This happens when you call the method deliberately
                InitializeConsole();
            }

            // Debug service action to run as console ...
            AppLogHelper.Log(Program.Log, null, AppLogEntryType.Info, () => "Running in console mode");
            Console.WriteLine("Press X to exit or any other key to START the server");
            var key = Console.ReadKey();
            // Only X, in either case, exits without starting. Any other key starts the server.
            if (key.KeyChar == 'x' || key.KeyChar == 'X')
            {
                FinalizeConsole();

                return;
            }
            // A start failure skips the stop action. Each failure waits for a key so the message
            // stays readable before the console is freed.
            try
            {
                consoleStartAction();
                Console.WriteLine("Server started");
                Console.WriteLine("Press a key to STOP the server");
                Console.ReadKey();
                try
                {
                    consoleStopAction();
                    Console.WriteLine("Server stopped");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Stopping server failed: " + ex);
                    Console.ReadKey();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Starting server failed: " + ex);
                Console.ReadKey();
            }

            // Reached after success and after either caught failure.
            FinalizeConsole();
        }

        #endregion

        #endregion
    }
}
