/*
 * Sender-plus-arguments delegates for the three kinds of data object notification: general events,
 * messages and property changes.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    public delegate void DatObjEventHandler(object sender, DatObjEventArgs e);

    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void DatObjMessageEventHandler(object sender, DatObjMessageEventArgs e);

    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void DatObjPropertyChangedEventHandler(object sender, DatObjPropertyChangedEventArgs e);
}
