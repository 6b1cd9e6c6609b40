/*
 * UnitType names unit kinds in one byte, with 0 meaning indeterminate. INotifyVersion exposes a
 * Version, an optional UnitType and a change event.
 */
namespace Evvovik.DentalUnitControl.CanDatObj
{
    using Version = System.Version;
    using System;

    public enum UnitType : byte
    {
        Indeterminate = 0, 
        Teneo = 1, 
        Sinius = 2, 
        Darwin = 3
    }

    public interface INotifyVersion
    {
        event EventHandler<VersionEventArgs> VersionChanged;

        Version Version { get; }
        UnitType? UnitType { get; }
    }
}
