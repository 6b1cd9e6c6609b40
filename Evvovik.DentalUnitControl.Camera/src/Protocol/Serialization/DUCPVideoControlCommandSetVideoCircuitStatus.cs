/*
 * The SetVideoCircuitStatus command payload, with one boolean On attribute.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable, DebuggerStepThrough, XmlType(AnonymousType=true), GeneratedCode("xsd", "2.0.50727.3038"), DesignerCategory("code")]
    public class DUCPVideoControlCommandSetVideoCircuitStatus
    {
        /// <summary>
        /// If the attribute is missing, the value stays false, so such a message reads the same as
        /// On="false".
        /// </summary>
        private bool onField;

        [XmlAttribute]
        public bool On
        {
            get
            {
                return this.onField;
            }
            set
            {
                this.onField = value;
            }
        }
    }
}
