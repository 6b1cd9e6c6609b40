using System;
using System.ComponentModel;

namespace Evvovik.DentalUnitControl.CanDatObj.Interfaces
{
    /// <summary>
    /// This interface is the time sync service interface
    /// </summary>
    public interface ITimeSync : INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Gets or sets the synchronize time.
        /// </summary>
        /// <value>
        /// The synchronize time.
        /// </value>
        DateTime SyncTime { get; set; }

        /// <summary>
        /// Gets a value indicating whether TimeSync is enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [time sync enabled]; otherwise, <c>false</c>.
        /// </value>
        bool? TimeSyncEnabled { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Toggles the time sync enabled.
        /// </summary>
        void ToggleTimeSyncEnabled();

        #endregion
    }
}
