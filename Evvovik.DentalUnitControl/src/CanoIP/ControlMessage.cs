/*
 * Wraps one CanoIPFrame as a sequential struct, serialized under the XML root element Control.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Evvovik.DentalUnitControl.CanoIP
{
    [XmlRoot("Control"), Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ControlMessage
    {
        [XmlArray("Ids")]
        public CanoIPFrame Frame;
    }
}
