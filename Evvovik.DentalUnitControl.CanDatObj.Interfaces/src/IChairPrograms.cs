using System;
using System.ComponentModel;

namespace Evvovik.DentalUnitControl.CanDatObj.Interfaces
{
    /// <summary>
    /// Represents an interface for accessing some chair alert programs of the dental unit.
    /// </summary>
    public interface IChairPrograms : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when the chair wants to store itself as an alert program.
        /// </summary>
        event EventHandler<ProgramStoreEventArgs> ChairProgramStoreRequested;
        
        /// <summary>
        /// Occurs when the chair wants to delete an alert program.
        /// </summary>
        event EventHandler ChairProgramDeleteRequested;

        /// <summary>
        /// Occurs when FunctionStatusPatient shall be toggled.
        /// </summary>
        event EventHandler FunctionStatusPatientChangeRequested;

        /// <summary>
        /// Gets the chair program id to delete.
        /// </summary>
        ushort? ChairProgramToDelete { get; }

        /// <summary>
        /// Gets the function status requested from the patient.
        /// </summary>
        bool FunctionStatusPatient { get; set; }

        /// <summary>
        /// Gets the function status requested from the dentist.
        /// </summary>
        bool FunctionStatusDentist { get; set; }

        /// <summary>
        /// Sets the error value.
        /// </summary>
        byte Error { set; }

        /// <summary>
        /// Gets all chair program ids.
        /// </summary>
        ushort[] AllChairProgramIds { get; }

        /// <summary>
        /// Sends the chair program.
        /// </summary>
        /// <param name="isProgramSet">if set to <c>true</c> [is program set].</param>
        /// <param name="chairProgramId">The chair program id.</param>
        /// <param name="parameters">The parameters.</param>
        void SendChairProgram(bool isProgramSet, ushort chairProgramId, ushort[] parameters);

        /// <summary>
        /// Toggles the chair program stored.
        /// </summary>
        void ToggleChairProgramStored();
    }
}
