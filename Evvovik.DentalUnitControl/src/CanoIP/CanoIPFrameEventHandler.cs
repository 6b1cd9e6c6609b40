/*
 * Handler type for events delivering a received CanoIP frame.
 */
namespace Evvovik.DentalUnitControl.CanoIP
{
    public delegate void CanoIPFrameEventHandler(object sender, CanoIPFrameMessageEventArgs e);
}
