using System;
using System.ComponentModel;

namespace Evvovik.DentalUnitControl.CanDatObj.Interfaces
{
    /// <summary>
    /// Interface for the IApexMonitor Settings
    /// </summary>
    public interface IApexMonitor : INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Gets the Current Position of the File in a Canal
        /// </summary>
        byte? ApexLevel { get; }
        /// <summary>
        /// Gets the max Level zoom-Levels for the buttons of the IFU3
        /// </summary>
        byte? ApexLevelMax { get; }
        /// <summary>
        /// Gets the Level which had been choosen by the User
        /// </summary>
        byte? ApexLevelStop { get; }
        /// <summary>
        /// Gets if the LevelStop is Visible or not
        /// </summary>
        bool? ApexLevelStopVisible { get; }
        /// <summary>
        /// Gets if tehrehas been a Measure Error
        /// </summary>
        bool? ApexMeasureError { get; }
        /// <summary>
        /// Gets if a hardware Error has occured.
        /// </summary>
        bool? ApexHardwareError { get; }
        /// <summary>
        /// Gets if the ApexMonitor is visible on the EasyTouch.
        /// </summary>
        bool? ApexVisibleOnEasyTouch { get; }
        /// <summary>
        /// Gets if the ApexMonitor is ready for use.
        /// </summary>
        bool? ApexReady { get; }
        /// <summary>
        /// Gets the name of the Apex-File
        /// </summary>
        string ApexFileName { get; }
        /// <summary>
        /// Indicates that the ApexDisplay has been toggled
        /// </summary>
        event EventHandler ApexDisplayToggled;
        /// <summary>
        /// Gets if the Locator is availble or not.
        /// </summary>
        bool? ApexLocatorAvailable { get; }
        /// <summary>
        /// Gets the AliveSignal of the ApexHandset
        /// </summary>
        ushort? ApexAliveSignal { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Refreshes the Filename.
        /// </summary>
        void RefreshFilename();

        /// <summary>
        /// Gets if the Localitor has done a Filclampmeasurement
        /// </summary>
        bool FileClampMeasurement { get; }

        #endregion        
    }
}
