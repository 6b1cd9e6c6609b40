/*
 * The Error element, with one CommandResult attribute. CameraRegistration accepts a registration
 * only when this value is NoError.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable, XmlType(AnonymousType=true), GeneratedCode("xsd", "2.0.50727.3038"), DesignerCategory("code"), DebuggerStepThrough]
    public class DUCPVideoControlResponseError
    {
        /// <summary>
        /// A missing attribute leaves the enum's zero value.
        /// </summary>
        private DUCPVideoControlResponseErrorCommandResult commandResultField;

        [XmlAttribute]
        public DUCPVideoControlResponseErrorCommandResult CommandResult
        {
            get
            {
                return this.commandResultField;
            }
            set
            {
                this.commandResultField = value;
            }
        }
    }
}
