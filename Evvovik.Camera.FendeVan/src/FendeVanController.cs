/*
 * Controls a USB camera model through RalvefenBaseController, passing its own VidPid and supplying
 * a fixed device id and model name. The focus and autofocus interface members map directly onto
 * base methods. The protected constructor lets a derived model reuse all of this with a different
 * VidPid.
 */
using System;
using System.Collections.Specialized;
using Evvovik.Camera.OpenInterface.Control;
using Evvovik.Diagnostics;
using Evvovik.IO.Usb;

namespace Evvovik.Camera.FendeVan
{
    public class FendeVanController : RalvefenBaseController, IFendenexFocusable, IFendenexAutoFocusable
    {
        public static readonly VidPid VidPid = "Vid_0927&Pid_701c";

        public FendeVanController()
            : this(null)
        {
        }
        public FendeVanController(NameValueCollection settings)
            : this(settings, null)
        {
        }
        public FendeVanController(NameValueCollection settings, EventHandler connected)
            : base(settings, connected, VidPid)
        {
        }
        protected FendeVanController(NameValueCollection settings, EventHandler connected, VidPid vidPid)
            : base(settings, connected, vidPid)
        {
        }

        protected override string DeviceId
        {
            get { return "DF405ADC-ABAD-4864-BB56-A231CA35BF10"; }
        }
        protected override string ModelName
        {
            get { return "FendeNex AF"; }
        }
        /// <summary>
        /// If no name has been set, VidPid is returned instead, so a controller built without
        /// settings still has a device name.
        /// </summary>
        public override string DeviceName
        {
            get
            {
                return String.IsNullOrEmpty(base.DeviceName) ? VidPid : base.DeviceName;
            }
            set
            {
                base.DeviceName = value;
            }
        }

        /// <summary>
        /// Explicit interface implementation that exposes the inherited LensPosition.
        /// </summary>
        Int32 IFendenexFocusable.LensPosition
        {
            get { return LensPosition; }
        }

        public Int32 MaxLensPosition
        {
            get { return 4096; }
        }
        public Int32 MinLensPosition
        {
            get { return 0; }
        }

        /// <summary>
        /// The UInt16 cast does no range check; in the default unchecked context, 70000 becomes
        /// 4464 and -1 becomes 65535.
        /// </summary>
        public void SetLensPosition(Int32 position)
        {
            SetLensPos((UInt16)position);
        }

        public void SetFocusFrameVisibility(Boolean visible)
        {
            SetFocusFrame(visible);
        }

        public void AdjustFocus()
        {
            StartAutoFocus();
        }
    }
}
