/*
 * Starts socat to join two raw pseudo-terminals, linked as the files host and device in a private
 * temporary folder, and waits until both links exist before handing out their paths. Dispose stops
 * socat and deletes the folder.
 */
namespace Evvovik.Tests.FendeNexDigital
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// A pseudo-terminal pair from socat: what is written to one end is read at the other. Host is
    /// the camera port the code opens, Device the end the device stand-in answers on.
    /// </summary>
    internal sealed class PtyPair : IDisposable
    {
        private readonly Process Socat;
        private readonly string Folder;

        public PtyPair()
        {
            Folder = Path.Combine(Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Host = Path.Combine(Folder, "host");
            Device = Path.Combine(Folder, "device");
            try
            {
                // raw and echo=0 pass bytes through unchanged and unechoed; link= puts each
                // terminal at a known path.
                Socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Host + " pty,raw,echo=0,link=" + Device) { UseShellExecute = false });
            }
            catch (Win32Exception e)
            {
                Directory.Delete(Folder, true);
                throw new InvalidOperationException("socat is needed for these tests (Debian package socat): " + e.Message, e);
            }
            // Polls up to 100 × 20 ms, about 2 s, for socat to create both links.
            for (int i = 0; i < 100 && !(File.Exists(Host) && File.Exists(Device)); i++)
                Thread.Sleep(20);
            if (!File.Exists(Host) || !File.Exists(Device))
            {
                // Dispose stops socat and removes the folder before the error is thrown.
                Dispose();
                throw new InvalidOperationException("socat made no pseudo-terminal pair");
            }
        }

        public string Host { get; private set; }

        public string Device { get; private set; }

        public void Dispose()
        {
            // Kill runs only if socat is still running; WaitForExit limits the wait to 2 s.
            if (!Socat.HasExited)
                Socat.Kill();
            Socat.WaitForExit(2000);
            Socat.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
