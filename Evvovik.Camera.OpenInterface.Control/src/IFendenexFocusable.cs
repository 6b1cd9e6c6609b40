namespace Evvovik.Camera.OpenInterface.Control
{
    /// <summary>
    /// Interface for manipulating the lens position on the intraoral camera.
    /// </summary>
    public interface IFendenexFocusable
    {
        int LensPosition { get; }
        int MaxLensPosition { get; }
        int MinLensPosition { get; }

        /// <summary>
        /// Positions are expected within MinLensPosition to MaxLensPosition, read from the device
        /// rather than hard-coded.
        /// </summary>
        void SetLensPosition(int position);
        void SetFocusFrameVisibility(bool visible);
    }
}
