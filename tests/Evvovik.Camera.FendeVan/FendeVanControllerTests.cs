/*
 * Exercises the FendeVan camera controller against a simulated device, and every test starts
 * through Connect, which builds the controller and waits until it is both connected and
 * initialized. The tests compare what the controller reports with the values set on the device,
 * and send commands to check that they reach it. They then drive pick-up and put-down reports from
 * the device side, and finally push the camera into its boot loader to check that commands fail
 * without waiting. The simulated device is state shared with the test: its properties are written
 * before connecting, and its OperationState and LensPosition are read back afterwards.
 */
namespace Evvovik.Tests.Camera.FendeVan
{
    using System;
    using System.Collections.Specialized;
    using System.Threading;
    using Evvovik.Camera.FendeVan.NativeControl;
    using Evvovik.Camera.OpenInterface.Control;
    using Evvovik.Stubs.FendeVanDevice;
    using Xunit;
    using OpenInterfaceVersion = Evvovik.Camera.OpenInterface.Version;

    public class FendeVanControllerTests
    {
        /// <summary>
        /// Polls in 50 ms steps, up to 100 times (about 5 s per phase), first for IsConnected and
        /// then for a non-zero serial number. If either never comes, it still returns the
        /// controller, and the calling test's assertions fail instead.
        /// </summary>
        internal static SimulatedFendeVanController Connect(SimulatedFendeVanDevice device)
        {
            var controller = new SimulatedFendeVanController(new NameValueCollection { { "initializeDelay", "0" } }, device);
            for (var i = 0; i < 100 && !((IFendenexControlDevice)controller).IsConnected; i++)
                Thread.Sleep(50);
            // Initialization runs inside Connect; the serial number is read last.
            for (var i = 0; i < 100 && controller.SerialAttributes.SerialNumber == 0; i++)
                Thread.Sleep(50);
            return controller;
        }

        [Fact]
        public void ConnectsAndInitializesFromTheDevice()
        {
            // ProductionMonth 7 and ProductionYear 19 are expected back as ManufactureDate 1 July
            // 2019: the year is offset from 2000 and the day is fixed at 1. Firmware 0.95
            // reappears as open-interface version 0.95.
            var device = new SimulatedFendeVanDevice { FirmwareVersion = new Version(0, 95), LensPosition = 1500, SerialNumber = 654321, ProductionMonth = 7, ProductionYear = 19 };
            using (var controller = Connect(device))
            {
                var attributes = (IFendenexDeviceAttributes)controller;
                Assert.True(((IFendenexControlDevice)controller).IsConnected);
                Assert.Equal(new OpenInterfaceVersion(0, 95), attributes.FirmwareVersion);
                Assert.Equal(new OpenInterfaceVersion(2, 1), attributes.HardwareVersion);
                Assert.Equal(new Version(1, 2), controller.ProtocolVersion);
                Assert.Equal(1500, controller.LensPosition);
                Assert.Equal("654321", attributes.SerialNumber);
                Assert.Equal(new DateTime(2019, 7, 1), attributes.ManufactureDate);
                // Firmware below 0.96 asks for an update.
                Assert.True(attributes.FirmwareUpdateRequired);
                // Initialization leaves the camera and its auto activation switched off.
                Assert.Equal((CameraOperationState)0, device.OperationState & (CameraOperationState.CamActive | CameraOperationState.ReedContactActive));
            }
        }

        [Fact]
        public void CommandsReachTheDeviceAndTheOperationStateFollows()
        {
            // FocusPosition is where the simulated autofocus leaves the lens, so AdjustFocus must
            // bring both device and controller to 3210.
            var device = new SimulatedFendeVanDevice { FocusPosition = 3210 };
            using (var controller = Connect(device))
            {
                Assert.True(controller.SetCameraActive(true));
                Assert.True((device.OperationState & CameraOperationState.CamActive) != 0);
                Assert.True(((IFendenexControlDevice)controller).IsActivated);

                ((IFendenexAutoFocusable)controller).AdjustFocus();
                Assert.Equal(3210, device.LensPosition);
                Assert.Equal(3210, ((IFendenexFocusable)controller).LensPosition);

                ((IFendenexFocusable)controller).SetLensPosition(777);
                Assert.Equal(777, device.LensPosition);
                Assert.Equal(777, controller.LensPosition);

                ((IFendenexManualActivation)controller).Deactivate();
                Assert.False(((IFendenexControlDevice)controller).IsActivated);
                Assert.True((device.OperationState & CameraOperationState.CamActive) == 0);
            }
        }

        [Fact]
        public void UnsolicitedReportsSignalUsageAndAutoActivation()
        {
            var device = new SimulatedFendeVanDevice();
            using (var controller = Connect(device))
            {
                // The handlers set these events when the controller reports a change, so the test
                // waits on them rather than reading properties straight after PickUp.
                var inUse = new ManualResetEventSlim();
                var free = new ManualResetEventSlim();
                var activated = new ManualResetEventSlim();
                ((IFendenexSignalsUsage)controller).UsageChanged += (s, e) => (e.InUse ? inUse : free).Set();
                ((IFendenexControlDevice)controller).OperationStateChanged += (s, e) => { if (e.Activated) activated.Set(); };
                ((IFendenexAutoActivationControl)controller).SetAutoActivation(true);
                Assert.True(((IFendenexAutoActivationControl)controller).IsAutoActivated);
                Assert.False(((IFendenexSignalsUsage)controller).InUse);

                device.PickUp();
                Assert.True(inUse.Wait(5000));
                Assert.True(activated.Wait(5000));
                Assert.True(((IFendenexSignalsUsage)controller).InUse);
                Assert.True(((IFendenexControlDevice)controller).IsActivated);

                device.PutDown();
                Assert.True(free.Wait(5000));
                // Deactivation may follow the UsageChanged event with a delay, so IsActivated is
                // polled for up to 2 s (100 × 20 ms).
                for (var i = 0; i < 100 && ((IFendenexControlDevice)controller).IsActivated; i++)
                    Thread.Sleep(20);
                Assert.False(((IFendenexControlDevice)controller).IsActivated);
            }
        }

        [Fact]
        public void CommandsToADeviceThatIsGoneReturnWithoutReply()
        {
            var device = new SimulatedFendeVanDevice();
            using (var controller = Connect(device))
            {
                var disconnected = new ManualResetEventSlim();
                ((IFendenexControlDevice)controller).ConnectionStateChanged += (s, e) => { if (!e.Connected) disconnected.Set(); };
                // AutoConnect is switched off so that, once the camera has dropped off,
                // IsConnected stays false for the checks below.
                controller.AutoConnect = false;

                // The camera answers, drops off and comes back as the boot loader.
                Assert.True(((IFendenexFirmwareUpdate)controller).ActivateBootLoader());
                Assert.True(disconnected.Wait(5000));
                Assert.False(((IFendenexControlDevice)controller).IsConnected);
                // With no device to answer, SetCameraActive reports false and StartAutoFocus
                // returns 0 instead of waiting for a reply.
                Assert.False(controller.SetCameraActive(true));
                Assert.Equal(0, controller.StartAutoFocus());
            }
        }
    }
}
