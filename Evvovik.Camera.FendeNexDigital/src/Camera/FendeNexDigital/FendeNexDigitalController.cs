/*
 * Adapts the native FendeNex control to five camera-control interfaces. The constructor maps each
 * pair of native events (connected and disconnected, activated and deactivated, picked up and put
 * down) onto one interface event carrying true or false. It then starts connecting on a
 * thread-pool thread, so construction returns before any device is found. Firmware version and
 * serial number come from the native Version and Signature; the other attributes are fixed values.
 * Manual activation and auto activation go straight to the native switch and claw-detection calls.
 */
using System;
using System.Collections.Specialized;
using System.Threading;
using Evvovik.Camera.OpenInterface.Control;
using Evvovik.Diagnostics;

namespace Evvovik.Camera.FendeNexDigital
{
    /// <summary>
    /// The FendeNex digital camera as the server uses a camera: the native control joined to the
    /// camera-control interfaces. The server creates it from its configuration with the device's
    /// settings; it then finds the camera's controller port and connects in the background, and
    /// connects again when the controller arrives later.
    /// </summary>
    public class FendeNexDigitalController : NativeControl.FendeNexDigital,
        IFendenexControlDevice, IFendenexDeviceAttributes, IFendenexManualActivation, IFendenexSignalsUsage, IFendenexAutoActivationControl
    {
        /// <summary>
        /// One logger shared by all instances.
        /// </summary>
        private static readonly IAppLog Log = AppLogManager.GetLogger(typeof(FendeNexDigitalController));

        /// <summary>
        /// Fixed identity returned as the attributes' Id.
        /// </summary>
        public static readonly Guid DeviceId = new Guid("45BBA9A2-07ED-45ea-B4D7-D3F4602B6F8A");

        public const string ModelName = "FendeNex digital";

        public FendeNexDigitalController(NameValueCollection settings) : base(settings)
        {
            // The interface events are raised with this wrapper as sender, and their handlers are
            // looked up when the native event fires, so subscribers added after construction still
            // receive them.
            Connected += (sender, e) => ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(true));
            Disconnected += (sender, e) => ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(false));
            Activated += (sender, e) => OperationStateChanged?.Invoke(this, new OperationStateChangedEventArgs(true));
            Deactivated += (sender, e) => OperationStateChanged?.Invoke(this, new OperationStateChangedEventArgs(false));
            PickedUp += (sender, e) => UsageChanged?.Invoke(this, new UsageChangedEventArgs(true));
            PutDown += (sender, e) => UsageChanged?.Invoke(this, new UsageChangedEventArgs(false));

            // Any controller port; with forceReconnect a missing camera is awaited, not an error.
            ThreadPool.QueueUserWorkItem(state =>
            {
                // Caught here because an exception left unhandled on a thread-pool thread ends the
                // process; a failed connect is only logged as a warning.
                try
                {
                    Connect(null, true);
                }
                catch (Exception ex)
                {
                    Log.WriteEntry(this, AppLogEntryType.Warning, "Could not connect to device. Reason: " + ex);
                }
            });
        }

        #region IFendenexControlDevice

        public event EventHandler<OperationStateChangedEventArgs> OperationStateChanged;

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        #endregion

        #region IFendenexDeviceAttributes

        /// <summary>
        /// The controller reports no hardware version: 0.0.
        /// </summary>
        OpenInterface.Version IFendenexDeviceAttributes.HardwareVersion
        {
            get { return new OpenInterface.Version(); }
        }

        OpenInterface.Version IFendenexDeviceAttributes.FirmwareVersion
        {
            get
            {
                var version = Version;
                // A missing native version gives 0.0; only major and minor are carried over, so
                // build and revision are dropped.
                return version != null ? new OpenInterface.Version(version.Major, version.Minor) : new OpenInterface.Version();
            }
        }

        /// <summary>
        /// The controller's signature, the only identification it reports.
        /// </summary>
        string IFendenexDeviceAttributes.SerialNumber
        {
            get { return Signature; }
        }

        string IFendenexDeviceAttributes.Manufacturer
        {
            // Fixed string, not read from the device.
            get { return "Example Imaging Corp"; }
        }

        string IFendenexDeviceAttributes.Model
        {
            get { return ModelName; }
        }

        DateTime IFendenexDeviceAttributes.ManufactureDate
        {
            // MinValue means no manufacture date is known.
            get { return DateTime.MinValue; }
        }

        Guid IFendenexDeviceAttributes.Id
        {
            get { return DeviceId; }
        }

        #endregion

        #region IFendenexManualActivation

        void IFendenexManualActivation.Activate()
        {
            // The resulting state reaches callers through OperationStateChanged, which the
            // constructor links to the native Activated and Deactivated events.
            SwitchOnAsync();
        }

        void IFendenexManualActivation.Deactivate()
        {
            SwitchOffAsync();
        }

        #endregion

        #region IFendenexSignalsUsage

        bool IFendenexSignalsUsage.InUse
        {
            // Mirrors the native pick-up state; UsageChanged follows the PickedUp and PutDown
            // events.
            get { return IsPickedUp; }
        }

        public event EventHandler<UsageChangedEventArgs> UsageChanged;

        #endregion

        #region IFendenexAutoActivationControl

        bool IFendenexAutoActivationControl.IsAutoActivated
        {
            // Auto activation is the native claw detection; the setter below switches it.
            get { return IsClawDetectionActive; }
        }

        void IFendenexAutoActivationControl.SetAutoActivation(bool active)
        {
            SetClawDetectionActive(active);
        }

        #endregion
    }
}
