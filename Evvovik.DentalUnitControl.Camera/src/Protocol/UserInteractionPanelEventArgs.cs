/*
 * Event data for a panel user-interaction message. It keeps the received MessageStream and adds
 * the parsed payload.
 */
namespace Evvovik.DentalUnitControl.Camera.Protocol
{
    using Serialization;

    internal class UserInteractionPanelEventArgs : MessageReceivedEventArgs
    {
        /// <summary>
        /// PanelUsedEventArgs reads Data.Command from this object.
        /// </summary>
        public UserInteractionPanelEventArgs(MessageReceivedEventArgs messageReceivedEventArgs, DUCPVideoControlEventUserInteractionPanel data) : base(messageReceivedEventArgs.MessageStream)
        {
            this.Data = data;
        }

        public DUCPVideoControlEventUserInteractionPanel Data { get; set; }
    }
}
