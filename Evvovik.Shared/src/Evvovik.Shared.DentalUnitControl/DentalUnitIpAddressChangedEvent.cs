using System.Net;

namespace Evvovik.Shared.DentalUnitControl
{
    /// <summary>
    /// The user changed the dental unit's IP address in the practice software; the SivisionConnect
    /// module hands it on to the service.
    /// </summary>
    public class DentalUnitIpAddressChangedEvent
    {
        public DentalUnitIpAddressChangedEvent(IPAddress dentalUnitIpAddress)
        {
            DentalUnitIpAddress = dentalUnitIpAddress;
        }

        public IPAddress DentalUnitIpAddress { get; private set; }

        public override string ToString()
        {
            return "DentalUnitIpAddress=" + DentalUnitIpAddress;
        }
    }
}
