/*
 * Carries CAN ids to subscribe to as an XML Ids array; marshaled, the array is fixed at one
 * unsigned 16-bit element.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Evvovik.DentalUnitControl.CanoIP
{
    [XmlRoot("Subscribe"), Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SubscribeMessage
    {
        [XmlArray("Ids"), MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.U2)]
        public ushort[] Ids;
    }
}
