/*
 * Narrows the composite model's CanObjModel and DatObjModel to specific types. Because the
 * parameters are covariant, a typed model can be used where a less specific interface is expected.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using Evvovik.Can;

    public interface ICompositeObjModel<out TCanObjModel, out TDatObjModel> : ICompositeObjModel
        where TCanObjModel : ICanObjModel where TDatObjModel : IDatObjModel

    {
        #region Public Properties

        new TCanObjModel CanObjModel { get; }

        new TDatObjModel DatObjModel { get; }

        #endregion
    }
}
