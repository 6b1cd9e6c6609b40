// Stand-in for the PCAN driver's .NET API (namespace Peak.Can.Basic, as 023 names it), whose driver
// is not available here: only the members that 023 calls. There is no PCAN hardware or driver behind it.
using System.Text;

namespace Peak.Can.Basic
{
    /// <summary>
    /// Status of a PCAN API call; zero is success, any other value an error.
    /// </summary>
    public enum TPCANStatus : uint
    {
        PCAN_ERROR_OK = 0,
    }

    /// <summary>
    /// The PCAN API calls that 023 makes.
    /// </summary>
    public static class PCANBasic
    {
        /// <summary>
        /// Writes the text of an error code into buffer. The stand-in knows no driver texts: it
        /// names the code and says that no PCAN driver is installed.
        /// </summary>
        public static TPCANStatus GetErrorText(TPCANStatus error, ushort language, StringBuilder buffer)
        {
            buffer.Clear();
            buffer.Append(error == TPCANStatus.PCAN_ERROR_OK ? "No error" : "PCAN error 0x" + ((uint)error).ToString("X") + " (no PCAN driver installed)");
            return TPCANStatus.PCAN_ERROR_OK;
        }
    }
}
