/*
 * The CameraRegistered payload, with one DeviceHolderType attribute. CameraRegistration maps
 * Active to true and every other value to false.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable, XmlType(AnonymousType=true), GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code")]
    public class DUCPVideoControlResponseCameraRegistered
    {
        /// <summary>
        /// A missing attribute leaves the enum's zero value, which CameraRegistration reads like
        /// any other value.
        /// </summary>
        private DUCPVideoControlResponseCameraRegisteredDeviceHolderType deviceHolderTypeField;

        [XmlAttribute]
        public DUCPVideoControlResponseCameraRegisteredDeviceHolderType DeviceHolderType
        {
            get
            {
                return this.deviceHolderTypeField;
            }
            set
            {
                this.deviceHolderTypeField = value;
            }
        }
    }
}
