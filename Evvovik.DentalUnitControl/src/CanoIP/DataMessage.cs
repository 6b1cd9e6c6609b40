/*
 * Wraps one CanoIPFrame as a sequential struct, serialized under the XML root element Data.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace Evvovik.DentalUnitControl.CanoIP
{
    [XmlRoot("Data"), Serializable, StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DataMessage
    {
        [XmlArray("Ids")]
        public CanoIPFrame Frame;
    }
}
