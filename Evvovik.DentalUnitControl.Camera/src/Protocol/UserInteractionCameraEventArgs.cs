/*
 * Event data for a camera user-interaction message. It keeps the received message's MessageStream
 * through the base class and adds the parsed camera payload.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol
{
    using Serialization;

    internal class UserInteractionCameraEventArgs : MessageReceivedEventArgs
    {
        /// <summary>
        /// A null messageReceivedEventArgs throws NullReferenceException before the base
        /// constructor runs.
        /// </summary>
        public UserInteractionCameraEventArgs(MessageReceivedEventArgs messageReceivedEventArgs, DUCPVideoControlEventUserInteractionCamera data) : base(messageReceivedEventArgs.MessageStream)
        {
            this.Data = data;
        }

        public DUCPVideoControlEventUserInteractionCamera Data { get; set; }
    }
}
