namespace Evvovik.Camera.OpenInterface.Control
{
    /// <summary>
    /// Interface for controlling auto activation of the intraoral sensor camera's activation sensor.
    /// </summary>
    public interface IFendenexAutoActivationControl
    {
        bool IsAutoActivated { get; }
        /// <summary>
        /// Passing false leaves activation to be driven by IFendenexManualActivation calls.
        /// </summary>
        void SetAutoActivation(bool active);
    }
}
