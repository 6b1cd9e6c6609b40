/*
 * Defines the string names of camera and image-view commands, tests a name for membership in fixed
 * groups, and translates numeric wParam/lParam pairs into those names. The numeric translators
 * write the name into slot 0 of a VideoEvent's MessageParams, or into a ref string, and return
 * true only when a name was produced. The string tests compare whole names. Pedal handling spans
 * two calls: a button-down message stores a tick count in static state shared by all callers, and
 * the later button-up reads and clears it, so the down must be processed before the up.
 */
using System;
using System.Linq;

namespace Evvovik.Business.Siucom.Contracts
{
    public sealed class SiucomEvents
    {
        #region "Camera Control's Events"
        /// <summary>
        /// These five CAMERA_ and BOF_ names are the ones IsCameraEvent(string) accepts. The
        /// CAPTURE_ and LIVESTREAM_ names below are not in that group.
        /// </summary>
        public const string CAMERA_ON = "CAMERA ON";
        public const string CAMERA_OFF = "CAMERA OFF";
        public const string CAMERA_FREEZE = "CAMERA FREEZE";
        public const string CAMERA_SAVE = "CAMERA SAVE";
        public const string BOF_WHITE = "BOF WHITE";

        public const string CAPTURE_CLOSED = "CAPTURE CLOSED";
        public const string CAPTURE_STARTED = "CAPTURE STARTED";
        
        public const string LIVESTREAM_CLOSED = "LIVESTREAM CLOSED";
        #endregion

        #region "Sedixis Control Events"
        /// <summary>
        /// Every SIDEXIS_ name except the custom one belongs to the group IsSidexisEvent(string)
        /// accepts. Only some of them also have a numeric code in the int overload.
        /// </summary>
        public const string SIDEXIS_NEXT_IMAGE = "NEXT IMAGE";
        public const string SIDEXIS_TILE = "TILE";
        public const string SIDEXIS_MAXIMIZE = "MAXIMIZE";

        public const string SIDEXIS_ZOOM_IN = "ZOOM IN";
        public const string SIDEXIS_ZOOM_OUT = "ZOOM OUT";
        public const string SIDEXIS_ROTATE_LEFT = "ROTATE LEFT";
        public const string SIDEXIS_ROTATE_RIGHT = "ROTATE RIGHT";
        public const string SIDEXIS_OPTIMAL_CONTRAST = "OPTIMAL CONTRAST";
        public const string SIDEXIS_RELIEF_FILTER = "RELIEF FILTER";

        public const string SIDEXIS_ARRANGE_CASCADE = "ARRANGE CASCADE";
        public const string SIDEXIS_STATUS = "STATUS";
        public const string SIDEXIS_CLOSE_CURRENT_FRAME = "CLOSE CURRENT FRAME";
        public const string SIDEXIS_CLOSE_ALL_FRAMES = "CLOSE ALL FRAMES";
        public const string SIDEXIS_ARRANGE_OVERLAPPED = "ARRANGE OVERLAPPED";
        public const string SIDEXIS_ROTATE_180 = "ROTATE 180";

        // Filter Effects
        public const string SIDEXIS_BLUR_FILTER = "BLUR FILTER";
        public const string SIDEXIS_SHARPEN_FILTER = "SHARPEN FILTER";
        public const string SIDEXIS_REMOVE_LAST_FILTER = "REMOVE LAST FILTER";
        public const string SIDEXIS_RESET_FILTER = "RESET FILTER";
        #endregion


        #region "Custom Event"
        /// <summary>
        /// Kept out of the SIDEXIS_ group, so IsSidexisEvent returns false for it. IsCustomEvent
        /// tests this name alone.
        /// </summary>
        public const string SIDEXIS_CUSTOM_EVENT = "CUSTOM";
        #endregion

        // For legacy camera, there is no camera id
        public const string LegacyCameraGuid = "00000000-0000-0000-0000-000000000000";

        /*
            wParam --> Message Menu ID
            lParam --> Message Menu CODE 
        */
        public const int MenuId = 1970;
        /// <summary>
        /// These are the lParam codes that accompany MenuId. They are powers of two, but the switch
        /// matches them exactly, so a combined value such as 12 is rejected.
        /// </summary>
        public const int CameraOn = 1;
        public const int CameraOff = 2;
        public const int PedalButtonDown = 4;
        public const int PedalButtonUp = 8;
        public const int ShortClick = 16;

        /* Messages from Remot-Control */
        public const int IDM_VIDEO_START_NG = WM_COMMAND + 6954;       //7227 = 273 + 6954
        public const int IDM_VIDEO_STOP_NG = WM_COMMAND + 6955;        //7228 = 273 + 6955
        public const int IDM_VIDEO_NEXTDEVICE_NG = WM_COMMAND + 6956;  //7229 = 273 + 6956
        public const int IDM_ISAVEUPDATE = WM_COMMAND - 47;           // 226 = 273 - 47
        public const int IDM_ISAVEUPDATE_NG = WM_COMMAND + 6766;       //7039 = 273 + 6766

        /// <summary>
        /// Declared after the IDM_ constants that use it, which is fine because C# constants may
        /// refer forward.
        /// </summary>
        private const int WM_COMMAND = 273;

        /// <summary>
        /// Holds the tick count of the last pedal press, or 0 when no press is pending. It is
        /// static, so all callers share one pending press.
        /// </summary>
        private static int _pedalDownTime = 0;

        /// <summary>
        /// Compares id against the five camera names with CompareTo, which compares by the current
        /// culture. id must not be null, because calling CompareTo on null throws.
        /// </summary>
        public static bool IsCameraEvent(string id)
        {
            if (id.CompareTo(SiucomEvents.CAMERA_ON) == 0 ||
                id.CompareTo(SiucomEvents.CAMERA_OFF) == 0 ||
                id.CompareTo(SiucomEvents.CAMERA_FREEZE) == 0 ||
                id.CompareTo(SiucomEvents.CAMERA_SAVE) == 0 ||
                id.CompareTo(SiucomEvents.BOF_WHITE) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool IsCameraEvent(int wParam, int lParam, ref VideoEvent message)
        {
            // A message with any other wParam is rejected before message is touched, so its slots
            // keep their old values.
            if (wParam != SiucomEvents.MenuId)
            {
                 return false;
            }
            // Slot 2 is cleared for every MenuId message, even ones that then return false, such
            // as a pedal press or an unknown lParam. Slot 0 is written only on success.
            message.MessageParams[2] = string.Empty;

            switch(lParam)
            {
                case SiucomEvents.CameraOn:
                    message.MessageParams[0] = SiucomEvents.CAMERA_ON;
                    break;
                case SiucomEvents.CameraOff:
                    message.MessageParams[0] = SiucomEvents.CAMERA_OFF;
                    break;
                case SiucomEvents.PedalButtonUp:
                    // An up with no recorded down, such as a second up or an up before any down,
                    // produces no event.
                    if (SiucomEvents._pedalDownTime == 0)
                    {
                        return false;
                    }
                    // The hold time picks the command. With a down at tick 5000, an up at 6200
                    // gives 1200 > 1000, so CAMERA SAVE. An up at 5800 gives 800, so CAMERA
                    // FREEZE. A hold of exactly 1000 also freezes.
                    if ((System.Environment.TickCount - SiucomEvents._pedalDownTime) >
                        (1000))                               // 1sec
                    {
                        message.MessageParams[0] = SiucomEvents.CAMERA_SAVE;
                    }
                    else
                    {
                        message.MessageParams[0] = SiucomEvents.CAMERA_FREEZE;
                    }
                    // Clearing the time ends the press, so the next up needs a fresh down.
                    SiucomEvents._pedalDownTime = 0;
                    break;
                case SiucomEvents.PedalButtonDown:
                    // The press is only recorded here and the event is emitted on the matching up,
                    // so a down always returns false.
                    SiucomEvents._pedalDownTime = System.Environment.TickCount;
                    return false;
                // A short click freezes at once and leaves any pending pedal time untouched.
                case SiucomEvents.ShortClick:
                    message.MessageParams[0] = SiucomEvents.CAMERA_FREEZE;
                    break;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Translates command messages by wParam alone, with no MenuId check, and ignores lParam.
        /// For example, wParam 7228 (IDM_VIDEO_STOP_NG) yields CAMERA OFF. Slot 2 is cleared even
        /// when the result is false.
        /// </summary>
        public static bool IsRemoteControlEvent(int wParam, int lParam, ref VideoEvent message)
        {
            message.MessageParams[2] = string.Empty;

            switch (wParam)
            {
                case SiucomEvents.IDM_VIDEO_START_NG:
                    message.MessageParams[0] = SiucomEvents.CAMERA_ON;
                    break;
                case SiucomEvents.IDM_VIDEO_STOP_NG:
                    message.MessageParams[0] = SiucomEvents.CAMERA_OFF;
                    break;
                // This code is recognised but produces no camera event, the same result as an
                // unknown wParam.
                case SiucomEvents.IDM_VIDEO_NEXTDEVICE_NG:
                    return false;
                // Both save codes map to the same CAMERA SAVE name.
                case SiucomEvents.IDM_ISAVEUPDATE:
                case SiucomEvents.IDM_ISAVEUPDATE_NG:
                    message.MessageParams[0] = SiucomEvents.CAMERA_SAVE;
                    break;
                default :
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Accepts the nineteen SIDEXIS_ names, including the filter names, and rejects the custom
        /// name and the camera names. id must not be null.
        /// </summary>
        public static bool IsSidexisEvent(string id)
        {
            if (id.CompareTo(SiucomEvents.SIDEXIS_ARRANGE_CASCADE) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_NEXT_IMAGE) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_TILE) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_MAXIMIZE) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_ZOOM_IN) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_ZOOM_OUT) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_ROTATE_LEFT) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_ROTATE_RIGHT) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_OPTIMAL_CONTRAST) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_RELIEF_FILTER) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_STATUS) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_CLOSE_ALL_FRAMES) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_CLOSE_CURRENT_FRAME) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_ARRANGE_OVERLAPPED) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_ROTATE_180) == 0 ||

                id.CompareTo(SiucomEvents.SIDEXIS_BLUR_FILTER) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_SHARPEN_FILTER) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_REMOVE_LAST_FILTER) == 0 ||
                id.CompareTo(SiucomEvents.SIDEXIS_RESET_FILTER) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Matches CUSTOM exactly, so a longer name such as "CUSTOM 1" is rejected.
        /// </summary>
        public static bool IsCustomEvent(string id)
        {
            if (id.CompareTo(SiucomEvents.SIDEXIS_CUSTOM_EVENT) == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Numeric counterpart of the string overload that writes the matched name into
        /// remoteControlCommand. It covers eleven of the names, so TILE, STATUS, the contrast name
        /// and the filter names never come from here.
        /// </summary>
        public static bool IsSidexisEvent(int wParam, int lParam, ref string remoteControlCommand)
        {
            // Any nonzero lParam rejects the message. For example, wParam 503 with lParam 0 gives
            // ROTATE 180, but the same wParam with lParam 1 returns false.
            if (lParam != 0)
                return false;

            switch (wParam)
            {
                case 501:
                    remoteControlCommand = SiucomEvents.SIDEXIS_ROTATE_LEFT;
                    break;
                case 502:
                    remoteControlCommand = SiucomEvents.SIDEXIS_ROTATE_RIGHT;
                    break;
                case 503:
                    remoteControlCommand = SiucomEvents.SIDEXIS_ROTATE_180;
                    break;
                case 511:
                    remoteControlCommand = SiucomEvents.SIDEXIS_ZOOM_IN;
                    break;
                case 512:
                    remoteControlCommand = SiucomEvents.SIDEXIS_ZOOM_OUT;
                    break;
                case 701:
                    remoteControlCommand = SiucomEvents.SIDEXIS_ARRANGE_CASCADE;
                    break;
                case 702:
                    remoteControlCommand = SiucomEvents.SIDEXIS_ARRANGE_OVERLAPPED;
                    break;
                case 721:
                    remoteControlCommand = SiucomEvents.SIDEXIS_NEXT_IMAGE;
                    break;
                case 514:
                    remoteControlCommand = SiucomEvents.SIDEXIS_MAXIMIZE;
                    break;
                case 715:
                    remoteControlCommand = SiucomEvents.SIDEXIS_CLOSE_CURRENT_FRAME;
                    break;
                case 716:
                    remoteControlCommand = SiucomEvents.SIDEXIS_CLOSE_ALL_FRAMES;
                    break;
                // On false, remoteControlCommand keeps whatever value the caller passed in.
                default:
                   return false;
            }
            return true;
        }
    }
}
