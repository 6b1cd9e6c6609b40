using System;

namespace Evvovik.Camera.OpenInterface.Control
{
    /// <summary>
    /// Read-only device details; FirmwareUpdateRequired tells the host whether
    /// IFendenexFirmwareUpdate must run before normal use.
    /// </summary>
    public interface IFendenexDeviceAttributes
    {
        Version HardwareVersion { get; }
        Version FirmwareVersion { get; }

        string SerialNumber { get; }
        string Manufacturer { get; }
        string Model { get; }
        DateTime ManufactureDate { get; }

        /// <summary>
        /// Determines whether firmware update is mandatory
        /// </summary>
        bool FirmwareUpdateRequired { get; }

        /// <summary>
        /// Gets the current GUID of the fendenex
        /// </summary>
        Guid Id { get; }
    }
}
