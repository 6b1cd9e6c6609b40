using System;
using System.Collections.ObjectModel;
using Evvovik.Can;

namespace Evvovik.DentalUnitControl.CanoIP
{
    /// <summary>
    /// The CAN messages that one CAN-over-IP data or control message carries.
    /// </summary>
    [Serializable]
    public class CanoIPFrame : Collection<CanMessage>
    {
    }
}
