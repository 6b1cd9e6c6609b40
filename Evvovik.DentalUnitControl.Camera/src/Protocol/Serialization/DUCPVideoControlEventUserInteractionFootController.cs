/*
 * A FootController interaction payload with one Command attribute. FootControllerUsedEventArgs
 * casts it to FootControllerCommand.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable, GeneratedCode("xsd", "2.0.50727.3038"), XmlType(AnonymousType=true), DesignerCategory("code"), DebuggerStepThrough]
    public class DUCPVideoControlEventUserInteractionFootController
    {
        /// <summary>
        /// The XML holds the member name, but the cast uses the numeric value, so the result
        /// depends only on how the two enums are declared.
        /// </summary>
        private DUCPVideoControlEventUserInteractionFootControllerCommand commandField;

        [XmlAttribute]
        public DUCPVideoControlEventUserInteractionFootControllerCommand Command
        {
            get
            {
                return this.commandField;
            }
            set
            {
                this.commandField = value;
            }
        }
    }
}
