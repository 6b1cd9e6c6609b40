using System.ComponentModel;

namespace Evvovik.DentalUnitControl.CanDatObj.Interfaces
{
    /// <summary>
    /// Every member here is nullable or write-only. A null InterfaceType or UnitTypeId means no
    /// value is known yet, so readers must handle null before use. PcAliveSignal and PcActive can
    /// only be set, never read back.
    /// </summary>
    public interface IDentalUnit : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the type of the interface.
        /// </summary>
        /// <value>
        /// The type of the interface.
        /// </value>
        DentalUnitUserInterfaceType? InterfaceType { get; }

        /// <summary>
        /// Gets the type of the unit.
        /// </summary>
        /// <value>
        /// The type of the unit.
        /// </value>
        ushort? UnitTypeId { get; }

        /// <summary>
        /// sets the PC alive signal.
        /// </summary>
        /// <value>
        /// The PC alive signal.
        /// </value>
        ushort PcAliveSignal { set; }

        /// <summary>
        /// sets the PC active status.
        /// </summary>
        /// <value>
        /// <c>true</c> if [PC active]; otherwise, <c>false</c>.
        /// </value>
        bool PcActive { set; }
    }
}
