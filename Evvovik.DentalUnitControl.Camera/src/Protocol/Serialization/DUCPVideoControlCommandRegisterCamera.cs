/*
 * The RegisterCamera command payload, with four attributes: an AutoFocusable flag plus
 * MajorVersion, MinorVersion and TypeID as bytes. These version attributes belong to the command
 * and are separate from the uint ones on VideoControl.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code"), XmlType(AnonymousType=true)]
    public class DUCPVideoControlCommandRegisterCamera
    {
        /// <summary>
        /// Written as "true" or "false". When reading, "1" and "0" are accepted as well, and a
        /// missing attribute leaves false.
        /// </summary>
        private bool autoFocusableField;
        /// <summary>
        /// The byte attributes hold 0 to 255. Text that is out of range or not a number, such as
        /// "300", makes deserialization throw. A missing attribute leaves 0.
        /// </summary>
        private byte majorVersionField;
        private byte minorVersionField;
        private byte typeIDField;

        [XmlAttribute]
        public bool AutoFocusable
        {
            get
            {
                return this.autoFocusableField;
            }
            set
            {
                this.autoFocusableField = value;
            }
        }

        [XmlAttribute]
        public byte MajorVersion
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
        public byte MinorVersion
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

        [XmlAttribute]
        public byte TypeID
        {
            get
            {
                return this.typeIDField;
            }
            set
            {
                this.typeIDField = value;
            }
        }
    }
}
