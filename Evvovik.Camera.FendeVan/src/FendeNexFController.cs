/*
 * Defines a camera controller bound to one USB vendor and product id, which it passes to the base
 * controller along with optional settings and a connected handler. Also defines event arguments
 * that carry the exception from a failed image write and let a handler request a retry.
 */
using System;
using System.Collections.Specialized;
using Evvovik.Camera.OpenInterface;
using Evvovik.Diagnostics;
using Evvovik.IO;
using Evvovik.IO.Usb;

namespace Evvovik.Camera.FendeVan
{
	public class FendeNexFController: RalvefenBaseController
    {
        public static readonly VidPid VidPid = "Vid_0927&Pid_701e";

        public FendeNexFController() : this(null)
        {
        }

        public FendeNexFController(NameValueCollection settings) : this(settings, null)
        {
        }

        /// <summary>
        /// The two shorter constructors chain here, passing null for the settings and handler they
        /// omit.
        /// </summary>
        public FendeNexFController(NameValueCollection settings, EventHandler connected) : base(settings, connected, VidPid)
		{
		}

        protected override string DeviceId { get { return "E2AEEB66-3AD1-454A-8CF9-F4C8C76C4B0D"; } }

        protected override string ModelName { get { return "FendeNex F"; } }

        public override string DeviceName
        {
            // A null or empty base name falls back to the vendor and product id text.
            get { return string.IsNullOrEmpty(base.DeviceName) ? VidPid : base.DeviceName; }
            set { base.DeviceName = value; }
        }
    }

    public class WriteImageFailedEventArgs: EventArgs
    {
        private readonly Exception _Exception;

        public WriteImageFailedEventArgs(Exception exception)
        {
            _Exception = exception;
        }

        /// <summary>
        /// True for OperationCanceledException or a derived type, and false when the exception is
        /// null.
        /// </summary>
        public bool IsCanceled { get { return Exception is OperationCanceledException; } }

        public Exception Exception { get { return _Exception; } }

        public virtual bool Retry { get; set; }
    }
}
