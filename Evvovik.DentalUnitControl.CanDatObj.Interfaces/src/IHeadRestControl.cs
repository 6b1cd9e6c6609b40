using System.ComponentModel;

namespace Evvovik.DentalUnitControl.CanDatObj.Interfaces
{
    /// <summary>
    /// Represents an interface for accessing head rest control logic.
    /// </summary>
    public interface IHeadRestControl : INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Gets the position of the head rest.
        /// </summary>
        int? HeadRestPosition { get; }

        /// <summary>
        /// Gets or sets the position setpoint of the head rest.
        /// </summary>
        int? HeadRestPositionSetpoint { get; set; }

        /// <summary>
        /// Gets the EasyTouch type.
        /// </summary>
        DentalUnitUserInterfaceType? EasyTouchType { get; }

        /// <summary>
        /// Gets a value indicating whether is headrest may be moved manually
        /// (e.g. without pressing the key or foot control)
        /// </summary>
        bool? HeadRestManualMove { get; }

        /// <summary>
        /// Gets the motoric headrest available.
        /// </summary>
        bool? MotoricHeadRestAvailable { get; }

        /// <summary>
        /// Sends the patient name if it's valid.
        /// </summary>
        /// <param name="patientName">Name of the patient.</param>
        void SendPatientNameValid(string patientName);

        /// <summary>
        /// Sends that the patient name is invalid.
        /// </summary>
        void SendPatientNameInvalid();
 
        #endregion
    }
}
