using System;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    /// <summary>
    /// Carries a CAN object or data object message to the handlers of a message event.
    /// </summary>
    public class ObjMessageEventArgs<T> : EventArgs
        where T : IObjMessage
    {
        public ObjMessageEventArgs(T message)
        {
            Message = message;
        }

        public T Message { get; private set; }

        public override string ToString()
        {
            return ReferenceEquals(Message, null) ? null : Message.ToString();
        }
    }

    /// <summary>
    /// Carries a CAN object message; handlers of ICanObjMessageProducer.CanObjMessage and
    /// ICanObjMessageConsumer.HandleCanObjMessage take it.
    /// </summary>
    public class CanObjMessageEventArgs : ObjMessageEventArgs<ICanObjMessage>
    {
        public CanObjMessageEventArgs(ICanObjMessage message)
            : base(message)
        {
        }
    }
}
