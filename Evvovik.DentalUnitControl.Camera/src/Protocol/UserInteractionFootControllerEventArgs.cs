/*
 * Event data for a foot-controller user-interaction message. It keeps the received MessageStream
 * and adds the parsed payload.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol
{
    using Serialization;

    internal class UserInteractionFootControllerEventArgs : MessageReceivedEventArgs
    {
        /// <summary>
        /// FootControllerUsedEventArgs reads Data.Command from this object and casts it.
        /// </summary>
        public UserInteractionFootControllerEventArgs(MessageReceivedEventArgs messageReceivedEventArgs, DUCPVideoControlEventUserInteractionFootController data) : base(messageReceivedEventArgs.MessageStream)
        {
            this.Data = data;
        }

        public DUCPVideoControlEventUserInteractionFootController Data { get; set; }
    }
}
