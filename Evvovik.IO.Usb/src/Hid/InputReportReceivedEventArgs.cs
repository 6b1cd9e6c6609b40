namespace Evvovik.IO.Usb.Hid
{
    using System;

    /// <summary>
    /// Event arguments containing received input report for marshalling with
    /// "System.EventArgs" across "System.AppDomain" boundary.
    /// </summary>
    public class InputReportReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of "InputReportReceivedEventArgs" class.
        /// </summary>
        /// <param name="inputReport">
        /// Input report.
        /// </param>
        public InputReportReceivedEventArgs(HidInputReport inputReport)
        {
            // The report is stored as given; no null check is made, so handlers should be ready
            // for a null InputReport.
            InputReport = inputReport;
        }

        /// <summary>
        /// Gets the input report.
        /// </summary>
        public HidInputReport InputReport
        {
            get;
            // The setter is protected so handlers cannot replace the report, while derived
            // argument types still can.
            protected set;
        }
    }
}
