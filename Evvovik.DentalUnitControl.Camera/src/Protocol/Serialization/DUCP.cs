/*
 * Root element DUCP of the XML protocol, declared for XmlSerializer with an empty namespace and a
 * single VideoControl child.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DebuggerStepThrough, DesignerCategory("code"), XmlRoot(Namespace="", IsNullable=false), XmlType(AnonymousType=true)]
    public class DUCP
    {
        private DUCPVideoControl itemField;

        /// <summary>
        /// The element is named VideoControl, not Item. A null value leaves the element out of the
        /// written XML.
        /// </summary>
        [XmlElement("VideoControl")]
        public DUCPVideoControl Item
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
