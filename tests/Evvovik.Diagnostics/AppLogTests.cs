/*
 * Starts application logging at level Info under a product name unique to the run. It writes
 * entries below and above that level, both directly and through lazily built messages, then polls
 * the trace file for up to 5 s (50 × 100 ms). Only entries at Info or above may reach the file.
 */
namespace Evvovik.Tests.Diagnostics
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Evvovik.Diagnostics;
    using Xunit;

    public class AppLogTests
    {
        [Fact]
        public void EntriesReachTheLogFileThroughTheLevelFilter()
        {
            string product = "LogTest" + Guid.NewGuid().ToString("N");
            AppLogManager.Instance.StartLogging(new AppLogStartOptions("Evvovik Tests", product, AppLogEntryLevel.Info));
            IAppLog log = AppLogManager.GetLogger(typeof(AppLogTests));
            log.WriteEntry(this, AppLogEntryType.Debug, "below the level");
            log.WriteEntry(this, AppLogEntryType.Warning, "above the level");
            log.Log(this, AppLogEntryType.Verbose, () => "lazy below the level");
            log.Log(this, AppLogEntryType.Critical, () => "lazy above the level");

            // The folder is built from common application data, the company name, the product name
            // and an _AppLog subfolder.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Evvovik Tests", product, "_AppLog");
            string text = string.Empty;
            for (int i = 0; i < 50 && !text.Contains("lazy above the level"); i++)
            {
                Thread.Sleep(100);
                string file = Directory.Exists(folder) ? Directory.GetFiles(folder, "Trace_*.log").FirstOrDefault() : null;
                if (file != null)
                {
                    // FileShare.ReadWrite lets the file be read while the logger still holds it
                    // open for writing.
                    using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        text = reader.ReadToEnd();
                    }
                }
            }

            Assert.Contains(";Warning;", text);
            Assert.Contains("above the level", text);
            Assert.Contains("lazy above the level", text);
            // This also excludes "lazy below the level", which contains the same text.
            Assert.DoesNotContain("below the level", text);
        }
    }
}
