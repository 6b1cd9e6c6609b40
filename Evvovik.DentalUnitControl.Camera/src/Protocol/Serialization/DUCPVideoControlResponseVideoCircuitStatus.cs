/*
 * The VideoCircuitStatus payload, with one IsOn attribute.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable, GeneratedCode("xsd", "2.0.50727.3038"), DesignerCategory("code"), DebuggerStepThrough, XmlType(AnonymousType=true)]
    public class DUCPVideoControlResponseVideoCircuitStatus
    {
        /// <summary>
        /// If the attribute is missing, the value stays false, so such a response reads as
        /// IsOn="false".
        /// </summary>
        private bool isOnField;

        [XmlAttribute]
        public bool IsOn
        {
            get
            {
                return this.isOnField;
            }
            set
            {
                this.isOnField = value;
            }
        }
    }
}
