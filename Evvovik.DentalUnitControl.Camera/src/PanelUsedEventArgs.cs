/*
 * Event data whose Command is a FootControllerCommand, either given directly or cast from a
 * protocol panel interaction.
 */
namespace Evvovik.DentalUnitControl.Camera
{
    using Protocol;
    using System;

    public class PanelUsedEventArgs : EventArgs
    {
        public PanelUsedEventArgs(FootControllerCommand command)
        {
            this.Command = command;
        }

        internal PanelUsedEventArgs(UserInteractionPanelEventArgs e)
        {
            // The cast converts the panel command enum into FootControllerCommand by its numeric
            // value, not by member name.
            this.Command = (FootControllerCommand) e.Data.Command;
        }

        public FootControllerCommand Command { get; private set; }
    }
}
