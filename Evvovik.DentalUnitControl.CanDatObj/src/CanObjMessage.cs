using System;
using System.ComponentModel;

namespace Evvovik.DentalUnitControl.CanDatObj
{
    /// <summary>
    /// The payload of one CAN object as sent or received; Data is null while nothing is known.
    /// </summary>
    public class CanObjMessage : ObjMessageBase<ICanObj>, ICanObjMessage
    {
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public CanObjMessage()
        {
        }

        public CanObjMessage(ICanObj @object, byte[] data, DateTime? timestamp)
            : base(@object, timestamp)
        {
            Data = data;
        }

        public byte[] Data { get; set; }

        public override string ToString()
        {
            return base.ToString() + " 0x" + Data.ToString("X2", " ");
        }
    }
}
