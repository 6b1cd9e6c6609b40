/*
 * The ChangeCameraStatus command payload, with a single PickUpStatus attribute written as the enum
 * member's name.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable, DesignerCategory("code"), XmlType(AnonymousType=true), GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough]
    public class DUCPVideoControlCommandChangeCameraStatus
    {
        /// <summary>
        /// If the attribute is missing, the enum's zero value is kept. ChangeCameraStatusEventArgs
        /// treats every value other than IsPickedUp as not picked up.
        /// </summary>
        private VideoControlCameraPickUpStatus pickUpStatusField;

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
