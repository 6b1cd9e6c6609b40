/*
 * Variant of FendeVanController with its own VidPid, device id and model name, and otherwise the
 * same focus behaviour.
 */
using System;
using System.Collections.Specialized;
using Evvovik.Diagnostics;
using Evvovik.IO.Usb;

namespace Evvovik.Camera.FendeVan
{
    public class FendeVanplusController : FendeVanController
    {
        public static readonly VidPid VidPid = "Vid_0927&Pid_701d";

        public FendeVanplusController()
            : this(null)
        {
        }
        public FendeVanplusController(NameValueCollection settings)
            : this(settings, null)
        {
        }
        /// <summary>
        /// Goes through the protected base constructor so the base controller is created with this
        /// class's VidPid.
        /// </summary>
        public FendeVanplusController(NameValueCollection settings, EventHandler connected)
            : base(settings, connected, VidPid)
        {
        }

        protected override string DeviceId
        {
            get { return "B31D5A95-303F-4B27-9DF5-1BF1164AC787"; }
        }
        protected override string ModelName
        {
            get { return "FendeNex AF+"; }
        }
        /// <summary>
        /// VidPid here refers to this class's field, which hides the one in FendeVanController.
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
    }
}
