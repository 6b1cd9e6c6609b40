/*
 * Lets a class mark its instance methods with DatObjPropertyChangedAttribute and collects them as
 * DatObjPropertyChangedEventHandler delegates bound to a given object. It also defines the event
 * data for a DAT object value change: the object, the new value boxed, and a tag taken from
 * DatObjModelBase.Tags when none is given. The generic subclass reads the value back as T.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    public class DatObjPropertyChangedAttribute : Attribute
    {
        /// <summary>
        /// Runs lazily as an iterator, so the null check and the reflection happen only when the
        /// result is enumerated. Each marked method must match the handler signature or
        /// CreateDelegate throws, and GetMethods does not return private methods declared in base
        /// classes.
        /// </summary>
        public static IEnumerable<Delegate> GetInvocationList(object target) {
            if (target == null) {
                throw new ArgumentNullException();
            }
            var methodInfos = target.GetType().GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod );
            IEnumerable<MethodInfo> methods = methodInfos.Where( ( MethodInfo method ) => { return method.GetCustomAttributes( typeof( DatObjPropertyChangedAttribute ), true ).Length > 0; } );
            foreach (var method in methods) {
                yield return Delegate.CreateDelegate(typeof(DatObjPropertyChangedEventHandler), target, method.Name);
            }
        }
    }

    public class DatObjPropertyChangedEventArgs : DatObjEventArgs
    {
        private object _Value;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DatObjPropertyChangedEventArgs() {
            
        }

        public DatObjPropertyChangedEventArgs(IDatObj @object)
            : this(@object, null, ReferenceEquals(DatObjModelBase.Tags, null) || DatObjModelBase.Tags.Count == 0 ? null : DatObjModelBase.Tags.Peek()) {
        }

        public DatObjPropertyChangedEventArgs(IDatObj @object, object value)
            : this(@object, value, (ReferenceEquals(DatObjModelBase.Tags, null) || DatObjModelBase.Tags.Count == 0 ? null : DatObjModelBase.Tags.Peek())) {
        }

        public DatObjPropertyChangedEventArgs(IDatObj @object, object value, object tag)
            : base(@object) {
            Value = value;
            Tag = tag;
        }

        public object Value {
            get { return _Value; }

            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set {
                _Value = value;
            }
        }
    }

    public class DatObjPropertyChangedEventArgs<T> : DatObjPropertyChangedEventArgs
    {
        public DatObjPropertyChangedEventArgs(IDatObj @object, T value)
            : base(@object, value) {
        }

        public new T Value {
            // Unboxes the stored value; for a nullable T such as uint?, a stored null comes back
            // as null.
            get { return (T)base.Value; }

            [EditorBrowsable(EditorBrowsableState.Advanced)]
            set {
                base.Value = value;
            }
        }
    }
}
