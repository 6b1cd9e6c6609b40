/*
 * A composite model that creates its own new NotifyVersionCanObjModel and NotifyVersionDatObjModel
 * and hands both to the generic CompositeObjModel base.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    public class NotifyVersionCompositeObjModel : CompositeObjModel<NotifyVersionCanObjModel, NotifyVersionDatObjModel>
    {
        #region Constructors and Destructors

        public NotifyVersionCompositeObjModel()
            : base(
                new NotifyVersionCanObjModel(), 
                new NotifyVersionDatObjModel())
        {
        }

        #endregion
    }
}
