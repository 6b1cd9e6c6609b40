/*
 * Tests which cameras CameraBox offers for a firmware update, and its holder check boxes.
 * GetCamerasToUpdate compares current device information with the previous set by DeviceKey and
 * keeps only connected devices whose attributes newly require an update.
 */
namespace Evvovik.Tests.SivisionConnect.ManagementConsole
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using Evvovik.SivisionConnect.Camera;
    using Evvovik.SivisionConnect.Management;
    using Evvovik.SivisionConnect.ManagementConsole.Controls;
    using Xunit;

    public class CameraBoxTests
    {
        /// <summary>
        /// A null updateRequired gives a device with no attributes at all.
        /// </summary>
        private static DeviceInformation Device(string name, bool connected, bool? updateRequired)
        {
            return new DeviceInformation
            {
                DeviceKey = new DeviceKey(Guid.NewGuid(), name),
                IsConnected = connected,
                Attributes = updateRequired.HasValue ? new DeviceAttributes { FirmwareUpdateRequired = updateRequired.Value } : null,
            };
        }

        [Fact]
        public void OnlyConnectedCamerasThatNewlyNeedAnUpdateAreOffered()
        {
            var already = Device("already", true, true);
            var fresh = Device("fresh", true, true);
            var unplugged = Device("unplugged", false, true);
            var noAttributes = Device("none", true, null);
            var previous = new Dictionary<DeviceKey, DeviceInformation>
            {
                { already.DeviceKey, Device("already", true, true) },
                { fresh.DeviceKey, Device("fresh", true, false) },
            };
            var currents = new[] { already, fresh, unplugged, noAttributes, null };

            // already needed an update before too, unplugged is not connected, none has no
            // attributes and the null entry is skipped, so only fresh, which needed none before,
            // is left.
            Assert.Equal(new[] { fresh }, CameraBox.GetCamerasToUpdate(previous, currents).ToArray());
            // With no previous set, every connected camera needing an update counts, giving
            // already and fresh in input order.
            Assert.Equal(new[] { already, fresh }, CameraBox.GetCamerasToUpdate(null, currents).ToArray());
            // No current devices gives an empty result rather than throwing.
            Assert.Empty(CameraBox.GetCamerasToUpdate(previous, null));
        }

        [Fact]
        public void HolderCheckBoxesShowTheSelectedCamera()
        {
            var cameras = new CameraBox();
            var list = (ListBox)cameras.Controls.Find("listBoxCameras", true).Single();
            var configured = (CheckBox)cameras.Controls.Find("checkBox_ConfiguredInMagneticHolder", true).Single();
            var putDown = (CheckBox)cameras.Controls.Find("checkBox_IsPutDownInMagneticHolder", true).Single();
            var device = Device("held", true, false);
            device.ConfiguredInActiveDeviceHolder = true;
            device.InUse = true;
            list.Items.Add(device);

            // Selecting the device fills the boxes: configured in the holder shows checked, and
            // with InUse set the put-down box stays unchecked.
            list.SelectedItem = device;
            Assert.Equal(CheckState.Checked, configured.CheckState);
            Assert.Equal(CheckState.Unchecked, putDown.CheckState);
        }
    }
}
