/*
 * Event data holding one ICompositeObjModel, which can be passed to the constructor or set later;
 * until it is set, the property returns null.
 */
using System;
using System.ComponentModel;
using Evvovik.DentalUnitControl.CanDatObj;
#pragma warning disable 1591

namespace Evvovik.DentalUnitControl.CanoIP
{
    public class CompositeObjModelChangedEventArgs : EventArgs
    {
        private ICompositeObjModel compositeObjModel;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public CompositeObjModelChangedEventArgs()
        {
        }

        public CompositeObjModelChangedEventArgs(ICompositeObjModel compositeObjModel)
        {
            this.CompositeObjModel = compositeObjModel;
        }

        public ICompositeObjModel CompositeObjModel
        {
            get { return this.compositeObjModel; }
            // Public but hidden from ordinary editor member lists, so any code holding this
            // instance can still replace the model after construction.
            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set { this.compositeObjModel = value; }
        }
    }
}
