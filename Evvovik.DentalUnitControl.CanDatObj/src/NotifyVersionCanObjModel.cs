namespace Evvovik.DentalUnitControl.CanDatObj
{
    /// <summary>
    /// The CAN object in which the unit reports its version and unit type (read by
    /// NotifyVersionDatObjModel).
    /// </summary>
    public class NotifyVersionCanObjModel : CanObjModelBase
    {
        public NotifyVersionCanObjModel()
            : base(CanObjDefinition.AK_VERSION_DATOBJ)
        {
        }

        public static class CanObjDefinition
        {
            /// <summary>
            /// Received from the unit; its 5 bytes hold the data objects at bits 1-32 and 33-38.
            /// The CAN id is this library's choice (no definition of the unit's id is at hand).
            /// </summary>
            public static readonly CanObj AK_VERSION_DATOBJ = new CanObj(0, "AK_VERSION_DATOBJ", 0x7F0, CanDirection.Rx, 5,
                NotifyVersionDatObjModel.DatObjDefinition.AK_VERSION_DATOBJ__MAJOR_MINOR,
                NotifyVersionDatObjModel.DatObjDefinition.AK_VERSION_DATOBJ__UNIT_TYPE);
        }
    }
}
