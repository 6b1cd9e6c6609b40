using System;
using System.ComponentModel;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    /// <summary>
    /// Common part of the CAN object and data object messages: the object, when it was seen and
    /// a tag naming who produced it.
    /// </summary>
    public abstract class ObjMessageBase<T> : IObjMessage<T>
        where T : IObj
    {
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        protected ObjMessageBase()
        {
        }

        protected ObjMessageBase(T @object, DateTime? timestamp)
        {
            Object = @object;
            Timestamp = timestamp;
        }

        public T Object { get; set; }

        object IMessage.Object
        {
            get { return Object; }
        }

        public DateTime? Timestamp { get; set; }

        public object Tag { get; set; }

        public override string ToString()
        {
            return (Timestamp.HasValue ? Timestamp.Value.ToString("dd.MM.yyyy HH:mm:ss.fff ") : "? ") + Object;
        }
    }
}
