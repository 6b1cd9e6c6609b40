using System;
using System.ComponentModel;

namespace Evvovik.DentalUnitControl.CanDatObj.Interfaces
{
    /// <summary>
    /// Remediation Service Interface
    /// </summary>
    [Obsolete("Please do not use. Currently in experimental phase for non-production usage within the UMS project.")]
    public interface IRemediation : INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Gets the days to next required remediation.
        /// </summary>
        /// <value>
        /// The days to next required remediation.
        /// </value>
        byte? DaysToNextRequiredRemediation { get; }

        /// <summary>
        /// Gets a value indicating whether [remediation active].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [remediation active]; otherwise, <c>false</c>.
        /// </value>
        bool? RemediationActive { get; }

        #endregion
    }
}
