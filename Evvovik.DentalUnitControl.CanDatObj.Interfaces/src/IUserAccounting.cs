using System.ComponentModel;

namespace Evvovik.DentalUnitControl.CanDatObj.Interfaces
{
    /// <summary>
    /// Interface to get the values of the User Accounting.
    /// </summary>
    public interface IUserAccounting : INotifyPropertyChanged
    {
        #region Members

        /// <summary>
        /// Gets the array of active users.
        /// </summary>
        string[] Users { get; }

        /// <summary>
        /// Gets the array of all available users.
        /// </summary>
        string[] AllUsers { get;}
        
        /// <summary>
        /// Gets the name of the current user.
        /// </summary>
        string CurrentUser { get; }

        #endregion
    }
}
