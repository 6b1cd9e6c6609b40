namespace Evvovik.Camera.OpenInterface.Control
{
    /// <summary>
    /// Interface for auto focusing the intraoral camera.
    /// </summary>
    public interface IFendenexAutoFocusable
    {
        /// <summary>
        /// Runs focus without a lens position, unlike IFendenexFocusable.SetLensPosition.
        /// </summary>
        void AdjustFocus();
    }
}
