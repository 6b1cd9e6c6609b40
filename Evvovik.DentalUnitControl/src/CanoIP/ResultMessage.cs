/*
 * Holds a single ResultCode, written as the XML attribute result and marshaled as one byte. Codes
 * are flags with Success as zero, so Failure|AccessDenied is 9.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Evvovik.DentalUnitControl.CanoIP
{
    [XmlRoot("Subscribe"), Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ResultMessage
    {
        [XmlAttribute("result"), MarshalAs(UnmanagedType.U1)]
        public ResultCode Result;
    }

    [Flags, Serializable]
    public enum ResultCode : byte
    {
        Success = 0,
        Failure = 1,
        Timeout = 2,
        Internal = 4,
        AccessDenied = 8,
        Unknown = 16
    }
}
