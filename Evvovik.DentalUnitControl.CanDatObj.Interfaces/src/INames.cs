using System.ComponentModel;

namespace Evvovik.DentalUnitControl.CanDatObj.Interfaces
{
    /// <summary>
    /// Represents an interface for accessing some name logic for dental units.
    /// </summary>
    public interface INames : INotifyPropertyChanged
    {
        /// <summary>
        /// Sends the name of the patient if it is valid.
        /// </summary>
      void SendPatientNameValid(string patientName);

      /// <summary>
      /// Sends that the patient name is invalid.
      /// </summary>
      void SendPatientNameInvalid();

      /// <summary>
      /// Sends the name of the dentist if it is valid.
      /// </summary>
      void SendDentistNameValid(string dentistName);

      /// <summary>
      /// Sends that the dentis name is invalid.
      /// </summary>
      void SendDentistNameInvalid();
   }
}
