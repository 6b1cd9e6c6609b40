namespace Evvovik.DentalUnitControl.Camera
{
    using Protocol;
    using System;

    public class PanelUsedEventArgs : EventArgs
    {
        public PanelUsedEventArgs(PanelCommand command)
        {
            this.Command = command;
        }

        /// <summary>
        /// Casts the serialized panel command to PanelCommand by numeric value; the two enums must
        /// keep matching underlying values.
        /// </summary>
        internal PanelUsedEventArgs(UserInteractionPanelEventArgs e)
        {
            this.Command = (PanelCommand) e.Data.Command;
        }

        public PanelCommand Command { get; private set; }
    }
}
