using System;

namespace Evvovik.DentalUnitControl.CanDatObj.Interfaces
{
    /// <summary>
    /// Represents an class, that can be used in combination with
    /// the ChairProgramStoreRequested event.
    /// 
    /// It contains necessary information for storing a chair program.
    /// </summary>
    public class ProgramStoreEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the chair program id.
        /// </summary>
        /// <value>
        /// The chair program id.
        /// </value>
        public byte ChairProgramId { get; set; }
        
        /// <summary>
        /// Gets or sets the unit type id.
        /// </summary>
        /// <value>
        /// The unit type id.
        /// </value>
        public byte UnitTypeId { get; set; }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        public ushort[] Parameters { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgramStoreEventArgs"/> class.
        /// </summary>
        /// <param name="chairProgramId">The chair program id.</param>
        /// <param name="unitTypeId">The unit type id.</param>
        /// <param name="parameters">The parameters.</param>
        public ProgramStoreEventArgs(byte chairProgramId, byte unitTypeId, ushort[] parameters)
        {
            // The array is stored by reference, not copied, so later changes by the caller show
            // through Parameters. Null is accepted as is, and no check ties its length to the
            // chair program or unit type.
            ChairProgramId = chairProgramId;
            UnitTypeId = unitTypeId;
            Parameters = parameters;
        }
    }
}
