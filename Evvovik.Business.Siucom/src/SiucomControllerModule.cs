/*
 * Plugs Siucom support into the host in three phases: RegisterComponents adds the remote control
 * client and the legacy handler to the container, WireComponents resolves them, starts the
 * named-pipe handler and initializes the legacy handler, and ActivateComponents launches
 * siucom.exe on a background task. WireComponents must run first because it sets the logger that
 * the launch uses, and the started process is killed when the main window closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

using Evvovik.Api.Common.V2;
using Evvovik.Api.Common.V2.CoreServices;
using Evvovik.Shared.Tools;

namespace Evvovik.Business.Siucom
{
    public class SiucomControllerModule : IGenericClientStub
    {

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr Win32_FindWindow(string ClassName, string WindowName);

        private ILogger _logger;
        /// <summary>
        /// Set only by a successful launch and read by TerminationHandler; it stays null when
        /// siucom.exe was not found or not started.
        /// </summary>
        private Process _siucomProcess;
        
        public void RegisterComponents(IServiceRegistrar serviceRegistrar)
        {
            serviceRegistrar.RegisterType<RemoteControlClient>();
            serviceRegistrar.RegisterType<SiucomMessagehandler>().As<ISiucomMessagehandler>();      
        }

        public void WireComponents(IServiceLocator serviceLocator)
        {
            _logger = serviceLocator.Resolve<ILoggerFactory>().GetLogger(this.GetType().Name);
            _logger.Debug("### Wire Siucom");
      
            var client = serviceLocator.Resolve<RemoteControlClient>();
            var eventAggregator = serviceLocator.Resolve<EventAggregator>();

            // GCHandle.Alloc with the default handle type keeps the pipe handler from being
            // collected, and since the handle is not stored it is never freed.
            GCHandle.Alloc(new SiucomPlusMessagehandler(_logger, eventAggregator, client));

            var siucomMessageHandler = serviceLocator.Resolve<ISiucomMessagehandler>();
            siucomMessageHandler.Initialize();

            Application.Current.MainWindow.Closed += TerminationHandler;

            _logger.Debug("### End Wire Siucom");
        }

        public void ActivateComponents(IServiceLocator serviceLocator)
        {
            // Runs on a thread-pool thread because the window wait can block for up to 50 seconds.
            Task.Run(() => { StartSiucomClassic(); });
        }


        private void StartSiucomClassic()
        {
            // Prefers siucom.exe under the 32-bit Program Files folder and falls back to the fixed
            // SIDEXIS folder; if neither file exists the method returns without logging anything.
            var siucomExeFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "SIUCOM\\siucom.exe");
            if (!File.Exists(siucomExeFileName) && !File.Exists("C:\\SIDEXIS\\siucom.exe"))
            {
                return;
            }
            if (!File.Exists(siucomExeFileName))
            {
                siucomExeFileName = "C:\\SIDEXIS\\siucom.exe";
            }

            try
            {
                // The wait polls every 50 ms for at most 50000 ms, so siucom.exe is started only
                // once a window of class MdiXFrameClass exists.
                _logger.Debug("launching siucom.exe...");

                // wait for the classic Sidexis legacy window to be created
                if (!WaitForSidexisLegacyWindow(50000))
                {
                    _logger.Error("Could not launch siucom.exe because Sidexis window is not available.");
                    return;
                }

                var startInfo = new ProcessStartInfo
                {
                    FileName = siucomExeFileName,
                    Arguments = "-A 1970"
                };
                _siucomProcess = Process.Start(startInfo);
                _logger.Debug("...siucom.exe launched.");
            }
            catch (Exception ex)
            {
                _logger.Warn("Could not launch siucom.exe. {0}", ex.Message);
            }
            
            // Reached after a launch or after a caught exception, but not after the early returns
            // above.
            _logger.Info("Loaded and activated.");
        }

        private static bool WaitForSidexisLegacyWindow(long maxWaitTimeotMsec)
        {
            var startTime = DateTime.Now;
            var ts = startTime - startTime;
            while (ts.TotalMilliseconds < maxWaitTimeotMsec)
            {
                IntPtr siucomExeWindow = Win32_FindWindow("MdiXFrameClass", null);
                if (siucomExeWindow.ToInt32() != 0)
                    return true;
                Thread.Sleep(50);
                ts = DateTime.Now - startTime;
            }
            return false;
        }


        /// <summary>
        /// Handles application termination
        /// Kills siucom.exe
        /// </summary>
        private void TerminationHandler(object sender, EventArgs e)
        {
            try
            {
                // Null when no process was started, in which case nothing is killed; any exception
                // from Kill is logged as a warning.
                if (_siucomProcess != null)
                {
                    _siucomProcess.Kill();
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Could not terminate siucom.exe. {0}", ex.Message);
            }

        }    
    }
}
