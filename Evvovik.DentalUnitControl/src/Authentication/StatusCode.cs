/*
 * Status flags; Success is zero, and failure reasons combine with Failure.
 */
using System;

namespace Evvovik.DentalUnitControl.Authentication
{
    [Flags, Serializable]
    public enum StatusCode : byte
    {
        Success = 0x00,
        Failure = 0x01,
        Timeout = 0x02,
        Internal = 0x04
    }
}
