/*
 * The Response element: an Error child and one payload, which is CameraRegistered, CameraStatus or
 * VideoCircuitStatus.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable, XmlType(AnonymousType=true), GeneratedCode("xsd", "2.0.50727.3038"), DesignerCategory("code"), DebuggerStepThrough]
    public class DUCPVideoControlResponse
    {
        private DUCPVideoControlResponseError errorField;
        private object itemField;

        /// <summary>
        /// There is no XmlElement attribute, so the element is named Error.
        /// CameraRegistrationResponse and CameraStatusResponse pair this value with their typed
        /// payload.
        /// </summary>
        public DUCPVideoControlResponseError Error
        {
            get
            {
                return this.errorField;
            }
            set
            {
                this.errorField = value;
            }
        }

        /// <summary>
        /// The runtime type of Item picks the element name, and the element name picks the type on
        /// reading. Any unlisted type makes serialization throw.
        /// </summary>
        [XmlElement("CameraRegistered", typeof(DUCPVideoControlResponseCameraRegistered)), XmlElement("CameraStatus", typeof(DUCPVideoControlResponseCameraStatus)), XmlElement("VideoCircuitStatus", typeof(DUCPVideoControlResponseVideoCircuitStatus))]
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
