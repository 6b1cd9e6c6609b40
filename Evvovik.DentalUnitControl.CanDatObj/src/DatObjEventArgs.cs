/*
 * Event data that carries the object an event concerns, plus a tag for DAT objects. When no tag is
 * passed, DatObjEventArgs takes the top of the DatObjModelBase.Tags stack, so args raised while a
 * model processes a message pick up whatever that model pushed, such as the message itself.
 */
using System;
using System.ComponentModel;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    public class ObjEventArgs : EventArgs
    {
        private object _Object;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ObjEventArgs() {
            
        }

        public ObjEventArgs(object @object) {
            // A null object is rejected here; only the parameterless constructor leaves Object
            // unset.
            if (ReferenceEquals(@object, null)) {
                throw new ArgumentNullException("object");
            }
            Object = @object;
        }

        public object Object {
            get { return _Object; }

            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set {
                _Object = value;
            }
        }

        public override string ToString() {
            var @object = Object;
            return !ReferenceEquals(@object, null) ? @object.ToString() : null;
        }
    }

    public class DatObjEventArgs : ObjEventArgs<IDatObj>
    {
        private object _Tag;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DatObjEventArgs()
            : this(null) {
            
        }

        /// <summary>
        /// The tag is null when the Tags stack is null or empty; Peek reads the top entry without
        /// removing it.
        /// </summary>
        public DatObjEventArgs(IDatObj @object)
            : this(@object, ReferenceEquals(DatObjModelBase.Tags, null) || DatObjModelBase.Tags.Count == 0 ? null : DatObjModelBase.Tags.Peek()) {
            
        }

        public DatObjEventArgs(IDatObj @object, object tag)
            : base(@object) {
            Tag = tag;
        }

        public object Tag {
            get { return _Tag; }
            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set { _Tag = value; }
        }
    }
}
