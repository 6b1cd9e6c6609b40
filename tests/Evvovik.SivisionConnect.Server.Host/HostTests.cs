/*
 * Runs the host program end to end through ServerProcess: once as a daemon whose startup is
 * checked in its log files and on its two ports, and twice with command-line flags whose effect is
 * read back from the configuration file the host rewrites. Each test owns a ServerProcess in a
 * using block, so the copied folder and any running daemon are removed when the test ends, also
 * when an assertion fails.
 */
namespace Evvovik.Tests.SivisionConnect.Server
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Xunit;

    /// <summary>
    /// The host program: its service mode under mono-service and its configuration flags.
    /// </summary>
    public class HostTests
    {
        /// <summary>
        /// Joins the text of every .log file in the shared application-data log folder, in
        /// directory-listing order, and returns an empty string when the folder does not exist yet,
        /// so a caller polling for log lines just sees no match.
        /// </summary>
        private static string ReadLogs()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Example Company", "Evvovik SIVISION connect Server", "_AppLog");
            if (!Directory.Exists(folder))
                return string.Empty;
            return string.Concat(Directory.GetFiles(folder, "*.log").Select(file =>
            {
                // ReadWrite and Delete sharing let the read succeed while the running host still
                // holds the log open for writing; a stricter share mode would make the open throw
                // while the service is up.
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }));
        }

        /// <summary>
        /// Start already waits for both ports, but the log lines may come later than the listening
        /// sockets, so the test polls the log separately.
        /// </summary>
        [Fact]
        public void ServiceStartsBothServicesLogsThemAndStopsOnKill()
        {
            using (var server = new ServerProcess())
            {
                server.Start();
                string management = "Opening Management Service on net.tcp://localhost:" + server.ManagementPort + "/Management";
                string camera = "Opening Camera Service on net.tcp://localhost:" + server.CameraPort + "/Camera";
                ServerProcess.WaitFor(() => { var log = ReadLogs(); return log.Contains(management) && log.Contains(camera); }, "the start in the log");
                string after = ReadLogs();
                // The log folder is shared with other runs, so the text is cut at the first line
                // naming this server's management port and the Opened messages must appear after
                // it.
                after = after.Substring(after.IndexOf(management));
                Assert.Contains("Management Service Opened", after);
                Assert.Contains("Camera Service Opened", after);

                // Stop returns false when the daemon outlived the 20-second wait after a plain
                // kill and had to be killed with -9; afterwards neither port may accept
                // connections.
                Assert.True(server.Stop(), "the service did not end on kill");
                Assert.False(ServerProcess.IsListening(server.ManagementPort));
                Assert.False(ServerProcess.IsListening(server.CameraPort));
            }
        }

        [Fact]
        public void ConfigureWritesTheConfigurationAndEnds()
        {
            using (var server = new ServerProcess())
            {
                // Excluding CameraPort keeps the new management port different from the camera
                // port already in the configuration.
                int port = ServerProcess.FreePort(server.CameraPort);
                Assert.Equal(0, server.Run("-configure -mgmtport:" + port + " -dentalunitip:127.0.0.2"));

                var section = XDocument.Load(server.ConfigurationFile).Root.Element("evvovik.sivisionconnect.server");
                Assert.Equal("127.0.0.2", (string)section.Attribute("dentalUnitIpAddress"));
                Assert.Equal(port.ToString(), (string)section.Element("managementService").Attribute("portNumber"));
                // The camera port was not given on the command line, so it must keep the value
                // WriteConfiguration put there.
                Assert.Equal(server.CameraPort.ToString(), (string)section.Element("cameraService").Attribute("portNumber"));
                // The flags run is expected to exit without opening the services, so nothing
                // listens on the new port.
                Assert.False(ServerProcess.IsListening(port));
            }
        }

        [Fact]
        public void MigrateAddsSelectUpOnlyFromAnOlderVersion()
        {
            // The camera entry's settings list only SelectDown; migrating from version 1.0.0 must
            // append SelectUp, while migrating from 9.0.0 must leave the value unchanged.
            const string fendeVan = "<clear /><add id=\"DF405ADC-ABAD-4864-BB56-A231CA35BF10\" name=\"FendeNex AF\" type=\"Evvovik.Camera.FendeVan.FendeVanController, Evvovik.Camera.FendeVan\"><settings><add key=\"autoFocusOnFootControllerCommands\" value=\"SelectDown\" /></settings></add>";
            using (var server = new ServerProcess(fendeVan))
            {
                Assert.Equal(0, server.Run("-migrate -version=1.0.0"));
                Assert.Equal("SelectDown, SelectUp", AutoFocusCommands(server));

                // The first migration rewrote the file, so the original camera entry is written
                // back before the second run.
                server.WriteConfiguration(fendeVan);
                Assert.Equal(0, server.Run("-migrate -version=9.0.0"));
                Assert.Equal("SelectDown", AutoFocusCommands(server));
            }
        }

        private static string AutoFocusCommands(ServerProcess server)
        {
            // Single throws unless exactly one settings entry has this key, so a migration that
            // duplicated the key also fails the test.
            return XDocument.Load(server.ConfigurationFile).Descendants("add")
                .Where(add => (string)add.Attribute("key") == "autoFocusOnFootControllerCommands")
                .Select(add => (string)add.Attribute("value")).Single();
        }
    }
}
