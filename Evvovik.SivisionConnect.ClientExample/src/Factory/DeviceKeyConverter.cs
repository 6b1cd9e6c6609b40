using System;
using System.ComponentModel;
using Evvovik.SivisionConnect.Camera;
using Evvovik.SivisionConnect.Configuration;

namespace Evvovik.SivisionConnect.Factory
{
    /// <summary>
    /// Converts an <see cref="IdName"/> device key from and to its text "(id, name)" (as
    /// <see cref="IdNameTypeConverter"/>) and offers the predefined <see cref="DeviceKey"/>
    /// instances as standard values; another key may still be typed in.
    /// </summary>
    public class DeviceKeyConverter : IdNameTypeConverter
    {
        private static readonly DeviceKey[] Devices =
        {
            DeviceKey.SimuCam, DeviceKey.FendeNexDigital, DeviceKey.FendeNexF, DeviceKey.FendeVan, DeviceKey.FendeVanplus, DeviceKey.Empty,
        };

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Array.ConvertAll(Devices, device => new IdName { Id = device.Id, Name = device.Name }));
        }
    }
}
