/*
 * Event data carrying a FootControllerCommand, either given directly or taken from a protocol
 * foot-controller interaction.
 */
namespace Evvovik.DentalUnitControl.Camera
{
    using Protocol;
    using System;

    public class FootControllerUsedEventArgs : EventArgs
    {
        public FootControllerUsedEventArgs(FootControllerCommand command)
        {
            this.Command = command;
        }

        internal FootControllerUsedEventArgs(UserInteractionFootControllerEventArgs e)
        {
            // The cast converts the enum by its numeric value. A null Data throws
            // NullReferenceException.
            this.Command = (FootControllerCommand) e.Data.Command;
        }

        public FootControllerCommand Command { get; private set; }
    }
}
