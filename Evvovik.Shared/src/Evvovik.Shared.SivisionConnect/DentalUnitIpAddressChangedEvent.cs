namespace Evvovik.Shared.SivisionConnect
{
    /// <summary>
    /// The dental unit's IP address as the SivisionConnect service has it configured.
    /// </summary>
    public class DentalUnitIpAddressChangedEvent
    {
        public DentalUnitIpAddressChangedEvent(string dentalUnitIpAddress)
        {
            DentalUnitIpAddress = dentalUnitIpAddress;
        }

        public string DentalUnitIpAddress { get; private set; }

        public override string ToString()
        {
            return "DentalUnitIpAddress=" + DentalUnitIpAddress;
        }
    }

    /// <summary>
    /// Asks the SivisionConnect module to publish the dental unit's IP address again.
    /// </summary>
    public class IpAddressRequestedEvent
    {
    }
}
