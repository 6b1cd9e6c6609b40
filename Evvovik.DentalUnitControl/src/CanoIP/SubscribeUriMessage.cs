/*
 * Carries CAN ids to subscribe to plus a Uri, written as the Ids array and the Uri attribute.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Evvovik.DentalUnitControl.CanoIP
{
    [XmlRoot("SubscribeUri"), Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SubscribeUriMessage
    {
        [XmlArray("Ids")]
        public ushort[] Ids;

        [XmlAttribute("Uri")]
        public Uri Uri;
    }
}
