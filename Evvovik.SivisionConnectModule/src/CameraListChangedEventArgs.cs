/*
 * Event arguments carrying the camera list given to CameraListChangedEvent subscribers; the list
 * is stored as passed, not copied.
 */
using System;
using System.Collections.Generic;

namespace Evvovik.SivisionConnect
{
    public class CameraListChangedEventArgs : EventArgs
    {
        public CameraListChangedEventArgs(List<CameraModel> cameras)
        {
            CameraList = cameras;
        }

        public List<CameraModel> CameraList { get; set; }
    }
}
