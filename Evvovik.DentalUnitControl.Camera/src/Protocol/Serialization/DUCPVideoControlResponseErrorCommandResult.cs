using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System;

namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    [GeneratedCode("xsd", "2.0.50727.3038")]
    [Serializable, XmlType(AnonymousType = true)]
    public enum DUCPVideoControlResponseErrorCommandResult
    {
        NoError,
        UnknownCommand,
        NoCameraConfigured,
    }
}
