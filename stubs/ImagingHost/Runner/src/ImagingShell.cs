// Stand-in for the imaging host program: its shell (tray icons, user input lock), the current
// patient, the open examination workspaces and the image import, which writes each imported image
// as a PNG file into a folder per patient (or per temporary folder name) under ImportFolder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Evvovik.Api.Common.V1.CoreServices;
using Evvovik.Api.Common.V2.Acquisition;
using Evvovik.Api.Common.V2.DomainModel;
using Evvovik.Api.Common.V2.MediaSession;
using Evvovik.Api.Common.V2.Shell;

namespace Evvovik.ImagingHost
{
    public class ImagingShell : IViewService, IUserInputController, IApplicationState, IMediaSessionGateway, IRasterImageImporter
    {
        private readonly ILogger _logger;
        private readonly object _sync = new object();
        private readonly List<Action> _trayActions = new List<Action>();
        private readonly List<Guid> _workspaces = new List<Guid>();
        private readonly List<string> _importedFiles = new List<string>();
        private int _locks;

        public ImagingShell(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.GetLogger("Host.Shell");
            ImportFolder = Environment.GetEnvironmentVariable("IMAGINGHOST_IMPORT") ?? Path.Combine(Path.GetTempPath(), "imaginghost-import");
        }

        public string ImportFolder { get; set; }

        /// <summary>
        /// The patient the host has open; null for none.
        /// </summary>
        public Guid? CurrentPatient { get; set; }

        public bool IsInputLocked
        {
            get { lock (_sync) { return _locks > 0; } }
        }

        /// <summary>
        /// The files written by the imports so far, in order.
        /// </summary>
        public IList<string> ImportedFiles
        {
            get { lock (_sync) { return _importedFiles.ToArray(); } }
        }

        public void RegisterTrayIcon(UserControl trayIcon, Action execute)
        {
            lock (_sync)
            {
                _trayActions.Add(execute);
                _logger.Info("Tray icon {0} registered: {1}", _trayActions.Count, trayIcon == null ? "(none)" : trayIcon.GetType().FullName);
            }
        }

        /// <summary>
        /// What a click on the tray icon with the given number (from 1) does; no such icon throws.
        /// </summary>
        public Action TrayIconClick(int number)
        {
            Action execute;
            lock (_sync)
            {
                execute = _trayActions[number - 1];
            }
            return () =>
            {
                _logger.Info("Tray icon {0} clicked", number);
                try
                {
                    execute();
                }
                catch (Exception ex)
                {
                    _logger.Error("Tray icon " + number + " failed:", ex);
                }
            };
        }

        /// <summary>
        /// Nothing is actually blocked: the call only raises the count that IsInputLocked reads,
        /// and disposing the returned InputLock lowers it once, whereas IUserInputController
        /// describes locking the host's user input until that object is disposed.
        /// </summary>
        public IDisposable Lock()
        {
            lock (_sync)
            {
                _locks++;
            }
            _logger.Info("User input locked");
            return new InputLock(this);
        }

        public IPatientSummary TryGetCurrentPatient()
        {
            var patient = CurrentPatient;
            return patient.HasValue ? new PatientSummary(patient.Value) : null;
        }

        public IMediaSessionSnapshot TryGetSessionSnapshot()
        {
            // Never null, even when no workspace is open (the list is then empty), whereas
            // IMediaSessionGateway allows null when there is no session.
            lock (_sync)
            {
                return new SessionSnapshot(_workspaces.ToArray());
            }
        }

        /// <summary>
        /// The select argument is not used and no image is selected, whereas IRasterImageImporter
        /// describes select as selecting the image in the workspace; imageType and deviceName reach
        /// only the log line.
        /// </summary>
        public void Import(BitmapSource image, RasterImageTypes imageType, string deviceName, Guid patientGuid, bool openWorkspace, bool select)
        {
            lock (_sync)
            {
                if (openWorkspace && _workspaces.Count == 0)
                {
                    _workspaces.Add(Guid.NewGuid());
                    _logger.Info("Examination workspace opened for patient {0}", patientGuid);
                }
            }
            Write(image, imageType, deviceName, patientGuid.ToString("D"));
        }

        public void ImportWithoutSelectedPatient(List<BitmapSource> images, RasterImageTypes imageType, string deviceName, string tempFolderName)
        {
            foreach (var image in images)
            {
                Write(image, imageType, deviceName, tempFolderName);
            }
        }

        private void Write(BitmapSource image, RasterImageTypes imageType, string deviceName, string folderName)
        {
            var folder = Path.Combine(ImportFolder, folderName);
            Directory.CreateDirectory(folder);
            string file;
            lock (_sync)
            {
                file = Path.Combine(folder, string.Format("{0:D3}.png", _importedFiles.Count + 1));
                _importedFiles.Add(file);
            }
            int stride = image.PixelWidth * 4;
            var pixels = new byte[stride * image.PixelHeight];
            image.CopyPixels(pixels, stride, 0);
            using (var bitmap = new Bitmap(image.PixelWidth, image.PixelHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                for (int y = 0; y < bitmap.Height; y++)
                {
                    Marshal.Copy(pixels, y * stride, data.Scan0 + y * data.Stride, stride);
                }
                bitmap.UnlockBits(data);
                bitmap.Save(file, ImageFormat.Png);
            }
            _logger.Info("Imported {0} image {1}x{2} from '{3}': {4}", imageType, image.PixelWidth, image.PixelHeight, deviceName, file);
        }

        private class InputLock : IDisposable
        {
            private ImagingShell _shell;

            public InputLock(ImagingShell shell)
            {
                _shell = shell;
            }

            public void Dispose()
            {
                if (_shell == null)
                {
                    return;
                }
                lock (_shell._sync)
                {
                    _shell._locks--;
                }
                _shell._logger.Info("User input unlocked");
                _shell = null;
            }
        }

        private class PatientSummary : IPatientSummary
        {
            public PatientSummary(Guid guid)
            {
                Guid = guid;
            }

            public Guid Guid { get; private set; }
        }

        private class SessionSnapshot : IMediaSessionSnapshot
        {
            public SessionSnapshot(IList<Guid> workspaces)
            {
                ExaminationWorkspaces = workspaces;
            }

            public IList<Guid> ExaminationWorkspaces { get; private set; }
        }
    }
}
