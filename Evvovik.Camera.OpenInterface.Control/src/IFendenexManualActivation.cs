namespace Evvovik.Camera.OpenInterface.Control
{
    /// <summary>
    /// Interface for controlling manual activation of the intraoral sensor's activation sensor.
    /// </summary>
    public interface IFendenexManualActivation
    {
        /// <summary>
        /// Activate and Deactivate are paired; OperationStateChanged reports each resulting state
        /// change.
        /// </summary>
        void Activate();
        void Deactivate();
    }
}
