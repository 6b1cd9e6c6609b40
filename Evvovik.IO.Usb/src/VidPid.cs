namespace Evvovik.IO.Usb
{
    using System;
    using System.Globalization;
    using Evvovik.IO.Properties;

    /// <summary>
    /// Provides access to the vendor and product IDs for USB devices.
    /// </summary>
    public struct VidPid
    {
        /// <summary>
        /// The vendor ID.
        /// </summary>
        private short _Vid;

        /// <summary>
        /// The product ID. If not specified just the vendor ID should be used to
        /// find a match.
        /// </summary>
        private short? _Pid;

        /// <summary>
        /// Initializes a new instance of "VidPid" struct.
        /// Provides access to vendor and product IDs to find a device match.
        /// </summary>
        /// <param name="vid">
        /// Vendor ID.
        /// </param>
        /// <param name="pid">
        /// Product ID.
        /// </param>
        public VidPid(short vid, short? pid)
        {
            _Vid = vid;
            _Pid = pid;
        }

        /// <summary>
        /// Gets the vendor ID.
        /// </summary>
        public short Vid
        {
            get
            { 
                return _Vid;
            }
        }

        /// <summary>
        /// Gets the product ID.
        /// </summary>
        public short? Pid
        {
            get
            {
                return _Pid;
            }
        }

        /// <summary>
        /// Converts the current IDs to a string in the format "VID_XXXX&PID_XXXX", where
        /// these 4-character strings are hexadecimal representations of the specified IDs.
        /// </summary>
        /// <returns>
        /// The equivalent string in the format "VID_XXXX&PID_XXXX", where these 4-character
        /// strings are hexadecimal representations of the specified IDs.
        /// </returns>
        public override string ToString()
        {
            // "Pid" is used twice here because Code Analysis doesn't seem to
            // understand that the conditional expression implies a non-null _Pid
            return Pid == null
                ? string.Format(CultureInfo.InvariantCulture, "Vid_{0:x4}", Vid)
                : string.Format(CultureInfo.InvariantCulture, "Vid_{0:x4}&Pid_{1:x4}", Vid, Pid);
        }

        /// <summary>
        /// Converts the specified string of the format
        /// <c>"Vid_0000&amp;Pid_0000"</c> to its <see cref="VidPid"/>
        /// equivalent.
        /// </summary>
        /// <param name="value">A string in the format <c>"Vid_0000&amp;Pid_0000"</c>.</param>
        /// <returns>A <see cref="VidPid"/> that is equivalent to the vendor and product
        /// IDs contained in <c><paramref name="value"/></c>.</returns>
        /// <exception cref="ArgumentNullException"><c><paramref name="value"/></c> is
        /// <see langword="null"/>.</exception>
        /// <exception cref="FormatException"><c><paramref name="value"/></c> is not in
        /// the format <c>"Vid_0000&amp;Pid_0000"</c>.</exception>
        public static VidPid Parse(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            string vid;
            string pid;
            VidPid vidPid;

            try
            {
                // Upper-casing lets "vid_" and "pid_" match as well as "VID_" and "PID_", since
                // the searches below use upper-case markers.
                value = value.ToUpperInvariant();

                // If "VID_" is absent, IndexOf returns -1 and the substring starts at 3; that
                // still yields four characters, which often fail hex parsing and become a
                // FormatException, though not in every case. Fewer than four characters after the
                // marker also throws.
                vid = value.Substring(value.IndexOf("VID_") + 4, 4);
                // A missing "PID_" yields a null product ID, matching the vendor-only form that
                // ToString writes.
                pid = value.Contains("PID_")
                    ? value.Substring(value.IndexOf("PID_") + 4, 4)
                    : null;

                // Hex values above 7FFF overflow a short and throw, so IDs such as "VID_8087" are
                // rejected rather than wrapped to a negative number.
                vidPid = new VidPid(
                    short.Parse(vid, NumberStyles.HexNumber),
                    pid != null ? short.Parse(pid, NumberStyles.HexNumber) : default(short?));
            }
            catch (Exception exception)
            {
                // Every parsing failure, including a range or overflow error, is rethrown as
                // FormatException with the original as the inner exception.
                throw new FormatException(
                    string.Format(CultureInfo.CurrentCulture, Resources.InvalidFormat, value),
                    exception);
            }
            
            return vidPid;
        }

        /// <summary>
        /// Converts the specified VID and PID to their string representation.
        /// </summary>
        /// <param name="vidPid">Vendor (VID) and product (PID) IDs.</param>
        /// <returns>The string representation of the specified VID and PID.</returns>
        public static implicit operator string(VidPid vidPid)
        {
            // The result follows ToString, so a value without a product ID becomes "Vid_xxxx" with
            // only the vendor part.
            return vidPid.ToString();
        }

        /// <summary>
        /// Converts the specified string to its <see cref="VidPid"/> equivalent.
        /// </summary>
        /// <param name="value">A string in the format <c>"Vid_0000&amp;Pid_0000"</c>.</param>
        /// <returns>A <see cref="VidPid"/> that is equivalent to the vendor and product
        /// IDs contained in <c><paramref name="value"/></c>.</returns>
        /// <exception cref="ArgumentNullException"><c><paramref name="value"/></c> is
        /// <see langword="null"/>.</exception>
        /// <exception cref="FormatException"><c><paramref name="value"/></c> is not in
        /// the format <c>"Vid_0000&amp;Pid_0000"</c>.</exception>
        /// <remarks>
        /// The value must use the following format, where "XXXX" specifies the vendor/product
        /// IDs as hexadecimal strings:
        /// <pre>"Vid_XXXX&amp;Pid_XXXX"</pre>
        /// </remarks>
        public static implicit operator VidPid(string value)
        {
            // A null string throws ArgumentNullException and a malformed one throws
            // FormatException; the conversion never yields a default value.
            return Parse(value);
        }
    }
}
