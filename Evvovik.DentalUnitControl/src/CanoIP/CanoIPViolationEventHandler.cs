/*
 * Handler type for events reporting an exception that broke the protocol.
 */
namespace Evvovik.DentalUnitControl.CanoIP
{
    public delegate void CanoIPViolationEventHandler(object sender, CanoIPViolationEventArgs e);
}
