using System;

namespace Evvovik.Can
{
    /// <summary>
    /// Represents the DOI_CAN_FRAME.bttype structure.
    /// </summary>
    /// <remarks>
    /// You can combine multiple <see cref="CanMessageType"/> values in one byte, e.g. with the | operator.
    /// </remarks>
    [Serializable, Flags]
    public enum CanMessageType : byte
    {
        /// <summary>
        /// No special flag specified: standard format, no remote transmission request, message is data.
        /// </summary>
        Standard = 0,

        /// <summary>
        /// Remote transmission request.
        /// </summary>
        /// <remarks>
        /// The RTR flag means that the message is not actual data but a request to retrieve it via a request message.
        /// </remarks>
        Rtr = 1,

        /// <summary>
        /// Extended format: (virtual) 29 bit identifier instead of 11 bit identifier.
        /// </summary>
        Extended = 2,

        /// <summary>
        /// This is a status message.
        /// </summary>
        /// <remarks>
        /// The status flag is a proprietary flag used by ESD. If this flag is set, the id of the CAN frame specifies a status message containing the status of the ESD CAN driver.
        /// </remarks>
        Status = 128,

        /// <summary>
        /// A data message (the same as <see cref="Standard"/>).
        /// </summary>
        Message = Standard,

        /// <summary>
        /// A request to retrieve the data (the same as <see cref="Rtr"/>).
        /// </summary>
        Request = Rtr,
    }
}
