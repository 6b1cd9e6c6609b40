/*
 * Turns panel interactions reported by the video control client into foot-controller button
 * presses. It subscribes to PanelUsed in the constructor and raises ButtonPressed for every panel
 * event.
 */
using System;
using System.Reflection;
using Evvovik.DentalUnitControl.Camera;
using Evvovik.Diagnostics;
using Evvovik.SivisionConnect.Camera;
using FootControllerCommand = Evvovik.SivisionConnect.Camera.FootControllerCommand;

namespace Evvovik.SivisionConnect.Server.Panel
{
    internal class PanelManager
    {
        #region Logging

        internal static readonly IAppLog Log = AppLogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        private CameraControlClient _VideoControlClient;

        public event EventHandler<FootControllerPressedEventArgs> ButtonPressed;

        public PanelManager(CameraControlClient videoControlClient)
        {
            _VideoControlClient = videoControlClient;
            _VideoControlClient.PanelUsed += _VideoControlClient_UserInteractionPanelReceived;
        }

        //Panel User Interaction Event - DUCP 

        private void _VideoControlClient_UserInteractionPanelReceived(object sender, PanelUsedEventArgs e)
        {
            AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Panel user interaction: " + e.Command);
            // Panel User Interaction is replaced by Foot Controller command F-F (=255)
            AppLogHelper.Log(Log, this, AppLogEntryType.Information, () => "Panel user interaction converted to foot controller command 255");
            // The handler is copied to a local first, so that an unsubscribe between the null
            // check and the call cannot lead to invoking null.
            var handler = ButtonPressed;
            if (handler != null)
            {
                // Every panel command maps to the same SimulateButtonPress, and e.Command is only
                // logged.
                handler(this, new FootControllerPressedEventArgs(FootControllerCommand.SimulateButtonPress));
            }
        }
    }
}
