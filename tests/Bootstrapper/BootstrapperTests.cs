/*
 * Runs the bootstrapper's private Main through reflection, with a recording msiexec first on PATH,
 * and checks the msiexec arguments it records: the package chosen by culture, and the log option.
 */
namespace Evvovik.Tests.Setup
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Threading;
    using Xunit;

    public class BootstrapperTests
    {
        /// <summary>
        /// The package path handed to msiexec must begin with this folder, the one the bootstrapper
        /// assembly was loaded from.
        /// </summary>
        private static readonly string ExeFolder = Path.GetDirectoryName(typeof(global::Bootstrapper.Program).Assembly.Location);

        // Runs the bootstrapper's Main with the msiexec stand-in (stubs/msiexec) first on PATH and
        // returns the arguments the stand-in was started with.
        private static string[] Run(CultureInfo culture, params string[] args)
        {
            // Each call gets a new file name, so no run reads another run's record; the recording
            // msiexec finds the file through MSIEXEC_RECORD.
            string record = Path.Combine(Path.GetTempPath(), "msiexec-" + Guid.NewGuid().ToString("N") + ".args");
            // Four folders up from the test assembly's folder, then stubs/msiexec; putting it
            // first on PATH makes a lookup of msiexec find it.
            string stub = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(BootstrapperTests).Assembly.Location), "..", "..", "..", "..", "stubs", "msiexec"));
            string path = Environment.GetEnvironmentVariable("PATH");
            CultureInfo current = CultureInfo.CurrentCulture;
            try
            {
                Environment.SetEnvironmentVariable("PATH", stub + Path.PathSeparator + path);
                Environment.SetEnvironmentVariable("MSIEXEC_RECORD", record);
                CultureInfo.CurrentCulture = culture;
                // Main is non-public and static; args is wrapped in an object[] so the whole
                // string[] becomes its one parameter.
                typeof(global::Bootstrapper.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
            }
            finally
            {
                CultureInfo.CurrentCulture = current;
                Environment.SetEnvironmentVariable("MSIEXEC_RECORD", null);
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // The record may appear only after Main returns, so this polls up to 100 times at 50
            // ms each, about 5 s.
            for (int i = 0; i < 100 && !File.Exists(record); i++)
                Thread.Sleep(50);
            Assert.True(File.Exists(record), "msiexec was not started");
            string[] lines = File.ReadAllLines(record);
            File.Delete(record);
            return lines;
        }

        [Theory]
        [InlineData(1031, @"x64\de-de\")]
        [InlineData(1033, @"x64\en-us\")]
        public void StartsMsiexecWithThePackageForBitnessAndCulture(int culture, string folder)
        {
            string[] started = Run(new CultureInfo(culture));
            Assert.Equal(2, started.Length);
            Assert.Equal("/i", started[0]);
            Assert.StartsWith(ExeFolder, started[1]);
            Assert.Contains(folder, started[1]);
            Assert.EndsWith("VideoModulesSetup.msi", started[1]);
        }

        /// <summary>
        /// For "/l=/tmp/evvovik setup.log" the arguments after the package are "/L*v" and the path,
        /// which stays one argument despite its space; for "/l=" there are none, so the join is
        /// empty.
        /// </summary>
        [Theory]
        [InlineData("/l=/tmp/evvovik setup.log", "/L*v|/tmp/evvovik setup.log")]
        [InlineData("/l=", "")]
        public void AddsTheLogOptionOnlyForALogPath(string argument, string expected)
        {
            string[] started = Run(new CultureInfo(1033), argument);
            Assert.Equal(expected, string.Join("|", started, 2, started.Length - 2));
        }
    }
}
