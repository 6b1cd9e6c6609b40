/*
 * Runs the host executable as a separate process in isolation for the tests. The constructor
 * copies the host's build output into a fresh temporary folder, picks two free ports and writes a
 * configuration there; Run then starts the host with flags and returns its exit code, while Start
 * launches it as a daemon under mono-service and records its pid from the lock file, which Stop
 * later uses to end it. Registry and home directory are redirected into the folder through
 * environment variables, and Dispose stops any daemon and deletes the folder.
 */
namespace Evvovik.Tests.SivisionConnect.Server
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// A copy of the host's output in a temporary folder, with its own configuration, registry and
    /// home, run the way the README starts it (mono-service) or with command-line flags (mono).
    /// </summary>
    public sealed class ServerProcess : IDisposable
    {
        /// <summary>
        /// Id of the simulated camera in the default configuration; the server and module tests
        /// find the camera by it.
        /// </summary>
        public const string SimuCamId = "E3E96D5F-BD61-4636-9940-77AA5E7C58CD";
        public const string ExeName = "Evvovik.SivisionConnect.Server.Host.exe";
        private static readonly Random Random = new Random();

        /// <summary>
        /// cameras is the XML placed inside the server section as the camera list; null selects one
        /// simulated camera entry with an initializeDelay setting of 100.
        /// </summary>
        public ServerProcess(string cameras = null)
        {
            Folder = Path.Combine(Path.GetTempPath(), "scserver-" + Guid.NewGuid().ToString("N"));
            // The host's output is found by going four levels up from this test assembly's folder
            // into the host project's Debug net48 folder; if that folder does not exist, the
            // directory listing below throws.
            var hostOutput = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ServerProcess).Assembly.Location), "..", "..", "..", "..", "Evvovik.SivisionConnect.Server.Host", "bin", "Debug", "net48"));
            Directory.CreateDirectory(Folder);
            // Only top-level files are copied; subfolders of the output are not.
            foreach (var file in Directory.GetFiles(hostOutput))
            {
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
            }
            Directory.CreateDirectory(Path.Combine(Folder, "registry"));
            Directory.CreateDirectory(Path.Combine(Folder, "home"));

            // The management port is picked first so the camera port can exclude it; FreePort(0)
            // excludes nothing, since 0 is outside its range.
            ManagementPort = FreePort(0);
            CameraPort = FreePort(ManagementPort);
            WriteConfiguration(cameras ?? "<clear /><add id=\"" + SimuCamId + "\" name=\"SDK SimuCam\" type=\"Evvovik.Stubs.FendeVanDevice.SimulatedFendeVanController, Evvovik.Stubs.FendeVanDevice\"><settings><add key=\"initializeDelay\" value=\"100\" /></settings></add>");
        }

        public string Folder { get; private set; }

        public int ManagementPort { get; private set; }

        public int CameraPort { get; private set; }

        public string ConfigurationFile
        {
            get { return Path.Combine(Folder, ExeName + ".config"); }
        }

        public int? ServicePid { get; private set; }

        /// <summary>
        /// A free port in the range that the management configuration accepts (49152-65535).
        /// </summary>
        public static int FreePort(int other)
        {
            while (true)
            {
                // Next's upper bound is exclusive, so ports run from 50000 to 64999, inside the
                // range the summary names.
                int port = Random.Next(50000, 65000);
                if (port == other)
                    continue;
                // A port counts as free when a listener can bind it on all interfaces; the
                // listener is stopped at once, so another process can still take the port before
                // the server binds it.
                var listener = new TcpListener(IPAddress.Any, port);
                try
                {
                    listener.Start();
                    return port;
                }
                catch (SocketException)
                {
                }
                finally
                {
                    listener.Stop();
                }
            }
        }

        public void WriteConfiguration(string cameras)
        {
            File.WriteAllText(ConfigurationFile,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <configSections>\n" +
                "    <section name=\"evvovik.sivisionconnect.server\" type=\"Evvovik.SivisionConnect.Server.Configuration.ServerConfigurationSection, Evvovik.SivisionConnect.Server\" />\n" +
                "  </configSections>\n" +
                "  <evvovik.sivisionconnect.server dentalUnitIpAddress=\"127.0.0.1\">\n" +
                "    <managementService portNumber=\"" + ManagementPort + "\" />\n" +
                "    <cameraService portNumber=\"" + CameraPort + "\" />\n" +
                "    " + cameras + "\n" +
                "  </evvovik.sivisionconnect.server>\n</configuration>\n");
        }

        private ProcessStartInfo StartInfo(string fileName, string arguments, bool redirect)
        {
            // The service daemon keeps the streams it was given: it gets none to fill.
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = Folder,
                UseShellExecute = false,
                RedirectStandardOutput = redirect,
                RedirectStandardError = redirect,
            };
            // MONO_IOMAP relaxes Mono's handling of path case and separators; MONO_REGISTRY_PATH
            // and HOME keep registry writes and per-user files inside the temporary folder, so
            // separate ServerProcess instances do not share that state.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Folder, "registry");
            startInfo.EnvironmentVariables["HOME"] = Path.Combine(Folder, "home");
            return startInfo;
        }

        /// <summary>
        /// Runs the host with flags and returns its exit code (the flags that change the
        /// configuration end the program).
        /// </summary>
        public int Run(string arguments)
        {
            // Both streams are redirected here and drained in the background; left unread, a full
            // pipe buffer could block the child so it never exits.
            using (var process = Process.Start(StartInfo("mono", ExeName + " " + arguments, true)))
            {
                process.StandardOutput.ReadToEndAsync();
                process.StandardError.ReadToEndAsync();
                // After 60 seconds the host is killed and a TimeoutException is thrown instead of
                // returning an exit code.
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    throw new TimeoutException("The host did not end: " + arguments);
                }
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Starts the service under mono-service and waits until both services accept
        /// connections.
        /// </summary>
        public ServerProcess Start()
        {
            var lockFile = Path.Combine(Folder, "server.lock");
            // A restart must not read the stopped service's pid.
            File.Delete(lockFile);
            // The daemon keeps running as its own process (Stop watches it through /proc), so this
            // wait covers only the launcher and its result is ignored; readiness is judged from
            // the lock file and ports.
            using (var process = Process.Start(StartInfo("mono-service", "-l:" + lockFile + " -d:" + Folder + " " + ExeName, false)))
            {
                process.WaitForExit(30000);
            }
            // The lock file can exist before the pid is written into it, so the wait also requires
            // non-empty content.
            WaitFor(() => File.Exists(lockFile) && File.ReadAllText(lockFile).Trim().Length > 0, "the service's lock file");
            // int.Parse throws FormatException if the trimmed content is not a number.
            ServicePid = int.Parse(File.ReadAllText(lockFile).Trim());
            WaitFor(() => IsListening(ManagementPort) && IsListening(CameraPort), "the services' ports");
            return this;
        }

        /// <summary>
        /// Stops the service as the README does (kill, which runs OnStop) and waits for its end.
        /// </summary>
        public bool Stop()
        {
            // No recorded pid means nothing was started or it was already stopped, so Dispose
            // after an explicit Stop just returns true.
            if (ServicePid == null)
                return true;
            int pid = ServicePid.Value;
            // kill without a signal option sends SIGTERM.
            using (var kill = Process.Start("kill", pid.ToString()))
            {
                kill.WaitForExit(5000);
            }
            // The daemon is no child of this process: watch its /proc entry.
            bool stopped = true;
            try
            {
                // The process has 20 seconds to disappear from /proc; on timeout it is killed with
                // -9 and the method reports false, so a test can tell a stop on SIGTERM from a
                // forced one.
                WaitFor(() => !Directory.Exists("/proc/" + pid), "the service's end", 20);
            }
            catch (TimeoutException)
            {
                stopped = false;
                using (var kill = Process.Start("kill", "-9 " + pid))
                {
                    kill.WaitForExit(5000);
                }
            }
            // Cleared in both outcomes, so a later Start records a fresh pid.
            ServicePid = null;
            return stopped;
        }

        public static bool IsListening(int port)
        {
            // A loopback connection that completes within one second counts as listening; a
            // refused attempt throws SocketException or leaves Connected false, and the pending
            // attempt is dropped when the client is disposed.
            using (var client = new TcpClient())
            {
                try
                {
                    var connect = client.BeginConnect(IPAddress.Loopback, port, null, null);
                    return connect.AsyncWaitHandle.WaitOne(1000) && client.Connected;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            // Checks condition first and compares with the deadline only after a false result,
            // sleeping 100 ms between checks; an exception thrown by condition ends the wait at
            // once.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // Stop's result is ignored here; an IOException while deleting, such as a file still
            // held open, leaves the folder behind instead of failing the test.
            Stop();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
