using System.ComponentModel;

namespace Evvovik.DentalUnitControl.CanDatObj.Interfaces
{
    /// <summary>
    /// Interface to access head rest functions
    /// </summary>
    public interface IHeadRestControl2 : INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Gets the actual position of the head rest.
        /// </summary>
        /// <value>
        /// The head rest position.
        /// </value>
        int? HeadRestPosition { get; }
        
        /// <summary>
        /// Gets or sets the head rest position setpoint.
        /// </summary>
        /// <value>
        /// The head rest position setpoint.
        /// </value>
        int? HeadRestPositionSetpoint { get; set; }
        
        /// <summary>
        /// Gets a value indicating whether [head rest manual move].
        /// </summary>
        /// <value>
        /// <c>true</c> if [head rest manual move]; otherwise, <c>false</c>.
        /// </value>
        bool? HeadRestManualMove { get; }
        
        /// <summary>
        /// Gets a value indicating whether [motoric head rest available].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [motoric head rest available]; otherwise, <c>false</c>.
        /// </value>
        bool? MotoricHeadRestAvailable { get; }

        #endregion
    }
}
