/*
 * The VideoControl element, with MajorVersion and MinorVersion attributes and one child that is a
 * Command, a Response or an Event.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code"), XmlType(AnonymousType=true)]
    public class DUCPVideoControl
    {
        private object itemField;
        private uint majorVersionField;
        private uint minorVersionField;

        /// <summary>
        /// A new instance carries MajorVersion 1 and MinorVersion 5. When reading, XmlSerializer
        /// overwrites only the attributes present in the XML, so any missing attribute keeps these
        /// defaults.
        /// </summary>
        public DUCPVideoControl()
        {
            this.majorVersionField = 1;
            this.minorVersionField = 5;
        }

        [XmlAttribute]
        public uint MajorVersion
        {
            get
            {
                return this.majorVersionField;
            }
            set
            {
                this.majorVersionField = value;
            }
        }

        [XmlAttribute]
        public uint MinorVersion
        {
            get
            {
                return this.minorVersionField;
            }
            set
            {
                this.minorVersionField = value;
            }
        }

        /// <summary>
        /// The runtime type of Item picks the element name: a DUCPVideoControlResponse is written
        /// as Response. When reading, the element name picks the type. Assigning any unlisted type
        /// makes serialization throw InvalidOperationException.
        /// </summary>
        [XmlElement("Command", typeof(DUCPVideoControlCommand)), XmlElement("Response", typeof(DUCPVideoControlResponse)), XmlElement("Event", typeof(DUCPVideoControlEvent))]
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
