/*
 * Translates a command string into one call on the remote controller passed to the constructor,
 * and HandleCommand can then be called any number of times.
 */
using Evvovik.Api.Common.V2.RemoteControl;

namespace Evvovik.Business.Siucom
{
    /// <summary>
    ///     Transform Siucom orders to Sivision orders
    /// </summary>
    public class RemoteControlClient
    {
        /// <summary>
        /// Target of every matched command; it is set only in the constructor.
        /// </summary>
        private readonly IRemoteController _remoteController;

        public RemoteControlClient(IRemoteController controller)
        {
            _remoteController = controller;
        }

        /// <summary>
        /// Compares the command against each known string in turn with no else branches, so every
        /// test runs; the strings are distinct, so at most one call is made, an unrecognised string
        /// does nothing, and a null command throws on the first CompareTo.
        /// </summary>
        public void HandleCommand(string command)
        {
            // CompareTo is a culture-aware, case-sensitive comparison that returns 0 only on
            // equality, so a lower-case "maximize" matches nothing.
            if (command.CompareTo("MAXIMIZE") == 0)
                _remoteController.ToggleMaximizeCurrentFrame();
            if (command.CompareTo("ARRANGE CASCADE") == 0)
                _remoteController.ArrangeFramesSideBySide();
            if (command.CompareTo("NEXT IMAGE") == 0)
                _remoteController.CycleFrame();
            if (command.CompareTo("TILE") == 0)
                _remoteController.ArrangeFramesSideBySide();
            if (command.CompareTo("ZOOM IN") == 0)
                _remoteController.ZoomIn();
            if (command.CompareTo("ZOOM OUT") == 0)
                _remoteController.ZoomOut();
            if (command.CompareTo("ROTATE LEFT") == 0)
                _remoteController.RotateLeft();
            if (command.CompareTo("ROTATE RIGHT") == 0)
                _remoteController.RotateRight();
            if (command.CompareTo("OPTIMAL CONTRAST") == 0)
                _remoteController.AddContrastOptimizationFilter();
            if (command.CompareTo("RELIEF FILTER") == 0)
                _remoteController.AddReliefFilter();
            // The STATUS command arranges frames by tooth state rather than reporting anything
            // back to the sender.
            if (command.CompareTo("STATUS") == 0)
                _remoteController.ArrangeFramesByToothState();
            if (command.CompareTo("CLOSE ALL FRAMES") == 0)
                _remoteController.CloseAllFrames();
            if (command.CompareTo("CLOSE CURRENT FRAME") == 0)
                _remoteController.CloseCurrentFrame();
            if (command.CompareTo("ARRANGE OVERLAPPED") == 0)
                _remoteController.ArrangeFramesOverlapped();
            if (command.CompareTo("ROTATE 180") == 0)
                _remoteController.RotateHalfCircle();
            if (command.CompareTo("BLUR FILTER") == 0)
                _remoteController.AddBlurFilter();
            if (command.CompareTo("SHARPEN FILTER") == 0)
                _remoteController.AddSharpenFilter();
            if (command.CompareTo("REMOVE LAST FILTER") == 0)
                _remoteController.RemoveLastFilter();
            if (command.CompareTo("RESET FILTER") == 0)
                _remoteController.ResetFilter();
        }
    }
}
