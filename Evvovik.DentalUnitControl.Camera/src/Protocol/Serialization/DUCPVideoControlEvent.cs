/*
 * The Event element, holding a single UserInteraction child.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol.Serialization
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Xml.Serialization;

    [Serializable, DebuggerStepThrough, XmlType(AnonymousType=true), GeneratedCode("xsd", "2.0.50727.3038"), DesignerCategory("code")]
    public class DUCPVideoControlEvent
    {
        private DUCPVideoControlEventUserInteraction userInteractionField;

        /// <summary>
        /// There is no XmlElement attribute, so the element takes the property name
        /// UserInteraction. A null value leaves the element out of the written XML.
        /// </summary>
        public DUCPVideoControlEventUserInteraction UserInteraction
        {
            get
            {
                return this.userInteractionField;
            }
            set
            {
                this.userInteractionField = value;
            }
        }
    }
}
