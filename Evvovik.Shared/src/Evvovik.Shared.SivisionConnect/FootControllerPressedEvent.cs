namespace Evvovik.Shared.SivisionConnect
{
    /// <summary>
    /// What a foot-controller press asks the video plug-in to do. The video plug-in acts on
    /// PauseRunCommand (freeze or unfreeze the live image) and SnapSaveCommand (save the image);
    /// the producers' names stand for these: the camera service's Decrement and the remote
    /// control's Save (sent for FREEZE) freeze, its Increment and MirrorOff (sent for SAVE) save.
    /// </summary>
    public enum FootControllerCommand
    {
        PauseRunCommand = 1,
        SnapSaveCommand = 2,
        Decrement = PauseRunCommand,
        Save = PauseRunCommand,
        Increment = SnapSaveCommand,
        MirrorOff = SnapSaveCommand
    }

    public class FootControllerPressedEvent
    {
        public FootControllerPressedEvent(FootControllerCommand command)
        {
            Command = command;
        }

        public FootControllerCommand Command { get; private set; }

        public override string ToString()
        {
            // The producers' names alias these two, so they are named here.
            switch (Command)
            {
                case FootControllerCommand.PauseRunCommand:
                    return "Command=PauseRunCommand";
                case FootControllerCommand.SnapSaveCommand:
                    return "Command=SnapSaveCommand";
                default:
                    return "Command=" + Command;
            }
        }
    }
}
