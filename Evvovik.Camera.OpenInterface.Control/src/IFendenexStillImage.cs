namespace Evvovik.Camera.OpenInterface.Control
{
    /// <summary>
    /// Interface for capturing a still image using the intraoral camera.
    /// </summary>
    public interface IFendenexStillImage
    {
        /// <summary>
        /// Returns nothing; the captured image is delivered outside this interface.
        /// </summary>
        void TakePicture();
    }
}
