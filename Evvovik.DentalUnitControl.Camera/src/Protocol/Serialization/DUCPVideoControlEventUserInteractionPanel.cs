/*
 * A Panel interaction payload with one Command attribute. PanelUsedEventArgs casts it by numeric
 * value into FootControllerCommand.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DesignerCategory("code"), XmlType(AnonymousType=true), DebuggerStepThrough]
    public class DUCPVideoControlEventUserInteractionPanel
    {
        /// <summary>
        /// A missing attribute leaves the enum's zero value.
        /// </summary>
        private DUCPVideoControlEventUserInteractionPanelCommand commandField;

        [XmlAttribute]
        public DUCPVideoControlEventUserInteractionPanelCommand Command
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
