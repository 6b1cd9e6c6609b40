namespace Evvovik.DentalUnitControl.CanDatObj
{
    /// <summary>
    /// A CAN object: the CAN id, its direction, payload length in bytes and the data objects in
    /// its payload.
    /// </summary>
    public class CanObj : ObjBase, ICanObj
    {
        public CanObj(int index, string name, int id, CanDirection direction, byte length, params IDatObj[] objects)
            : base(index, name)
        {
            Id = id;
            Direction = direction;
            Length = length;
            Objects = objects;
        }

        public int Id { get; private set; }

        public CanDirection Direction { get; private set; }

        public byte Length { get; private set; }

        public IDatObj[] Objects { get; private set; }

        public override string ToString()
        {
            return Index + ":" + Name + " (0x" + Id.ToString("X3") + ", " + Direction + ")";
        }
    }
}
