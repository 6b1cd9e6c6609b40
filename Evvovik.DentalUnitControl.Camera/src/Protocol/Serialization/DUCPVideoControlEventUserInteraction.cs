/*
 * The UserInteraction element, wrapping one of VideoCircuit, Camera, FootController or Panel.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable, GeneratedCode("xsd", "2.0.50727.3038"), XmlType(AnonymousType=true), DesignerCategory("code"), DebuggerStepThrough]
    public class DUCPVideoControlEventUserInteraction
    {
        private object itemField;

        /// <summary>
        /// The runtime type of Item picks the element name, and the element name picks the type on
        /// reading. The Protocol UserInteraction EventArgs classes carry the Camera, FootController
        /// and Panel payload types.
        /// </summary>
        [XmlElement("VideoCircuit", typeof(DUCPVideoControlEventUserInteractionVideoCircuit)), XmlElement("Camera", typeof(DUCPVideoControlEventUserInteractionCamera)), XmlElement("FootController", typeof(DUCPVideoControlEventUserInteractionFootController)), XmlElement("Panel", typeof(DUCPVideoControlEventUserInteractionPanel))]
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
