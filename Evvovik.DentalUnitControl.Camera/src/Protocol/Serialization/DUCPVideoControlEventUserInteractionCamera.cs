/*
 * A camera interaction payload with ActiveDeviceStatus and PickUpStatus attributes, which use the
 * same enums as the camera status response.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable, DebuggerStepThrough, XmlType(AnonymousType=true), GeneratedCode("xsd", "2.0.50727.3038"), DesignerCategory("code")]
    public class DUCPVideoControlEventUserInteractionCamera
    {
        /// <summary>
        /// A missing attribute leaves the enum's zero value. Text that names no member of the enum
        /// makes deserialization throw.
        /// </summary>
        private VideoControlCameraActiveDeviceStatus activeDeviceStatusField;
        private VideoControlCameraPickUpStatus pickUpStatusField;

        [XmlAttribute]
        public VideoControlCameraActiveDeviceStatus ActiveDeviceStatus
        {
            get
            {
                return this.activeDeviceStatusField;
            }
            set
            {
                this.activeDeviceStatusField = value;
            }
        }

        [XmlAttribute]
        public VideoControlCameraPickUpStatus PickUpStatus
        {
            get
            {
                return this.pickUpStatusField;
            }
            set
            {
                this.pickUpStatusField = value;
            }
        }
    }
}
