/*
 * The Command element, wrapping one of five command payloads. The payload's element name and its
 * class map one to one.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code"), XmlType(AnonymousType=true)]
    public class DUCPVideoControlCommand
    {
        private object itemField;

        /// <summary>
        /// Code reading a command must check Item's runtime type to tell which one arrived. For
        /// example, a DUCPVideoControlCommandGetCameraStatus is written as an empty GetCameraStatus
        /// element.
        /// </summary>
        [XmlElement("ChangeCameraStatus", typeof(DUCPVideoControlCommandChangeCameraStatus)), XmlElement("RegisterCamera", typeof(DUCPVideoControlCommandRegisterCamera)), XmlElement("GetCameraStatus", typeof(DUCPVideoControlCommandGetCameraStatus)), XmlElement("GetVideoCircuitStatus", typeof(DUCPVideoControlCommandGetVideoCircuitStatus)), XmlElement("SetVideoCircuitStatus", typeof(DUCPVideoControlCommandSetVideoCircuitStatus))]
        public object Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }
    }
}
