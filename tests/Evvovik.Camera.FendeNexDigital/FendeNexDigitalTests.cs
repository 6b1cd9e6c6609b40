/*
 * Tests the FendeNex digital native control and its controller against FendeNexDigitalDevice on
 * the other end of a pseudo-terminal pair. Each test sets the device's state, then connects a
 * subclass that skips the WMI port search and opens the host end directly. It then checks what the
 * camera reports and what the camera wrote to the device. xUnit makes a new class instance for
 * each test, so each test gets its own pair and device. Dispose closes the cameras first, then the
 * device, then the pair.
 */
namespace Evvovik.Tests.FendeNexDigital
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Threading;
    using Evvovik.Camera.FendeNexDigital;
    using Evvovik.Camera.OpenInterface.Control;
    using Evvovik.Stubs;
    using Xunit;
    using NativeControl = Evvovik.Camera.FendeNexDigital.NativeControl;

    // The native control and its controller, joined through the serial library stand-in to the
    // device stand-in on a pseudo-terminal pair.
    public class FendeNexDigitalTests : IDisposable
    {
        /// <summary>
        /// The upper bound for every wait on the device or the controller in these tests.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        private readonly PtyPair Pty = new PtyPair();
        private readonly FendeNexDigitalDevice Device;
        private readonly List<IDisposable> Cameras = new List<IDisposable>();

        public FendeNexDigitalTests()
        {
            Device = new FendeNexDigitalDevice(Pty.Device);
        }

        public void Dispose()
        {
            foreach (var camera in Cameras)
                camera.Dispose();
            Device.Dispose();
            Pty.Dispose();
        }

        private static NameValueCollection Settings()
        {
            return new NameValueCollection { { "initializeDelay", "10" }, { "clawDelay", "20" }, { "activatedDelay", "0" }, { "deactivateDelay", "10" } };
        }

        // Connect finds the port through WMI, which Mono lacks; these go on from where Connect has
        // found it, as Connect does.
        private class PtyFendeNexDigital : NativeControl.FendeNexDigital
        {
            public PtyFendeNexDigital() : base(Settings())
            {
            }

            public void ConnectTo(string portName)
            {
                // The data I/O signal is reset before the port is opened; Connected is raised on
                // this thread, as the check right after ConnectTo shows.
                FinalizeDataIOSignal.Reset();
                InitializeDataIO(portName);
                OnConnected(EventArgs.Empty);
            }
        }

        private class PtyController : FendeNexDigitalController
        {
            public PtyController() : base(Settings())
            {
            }

            public void ConnectTo(string portName)
            {
                // The controller's own search for a port runs first and fails here (no WMI).
                Assert.True(SpinWait.SpinUntil(() => ControlNotifier.IsEnabled && !IsConnecting, Timeout));
                Assert.False(IsConnected);
                FinalizeDataIOSignal.Reset();
                InitializeDataIO(portName);
                OnConnected(EventArgs.Empty);
            }
        }

        private PtyFendeNexDigital Connect()
        {
            var camera = new PtyFendeNexDigital();
            // Added before connecting, so Dispose closes the camera even if connecting fails.
            Cameras.Add(camera);
            camera.ConnectTo(Pty.Host);
            return camera;
        }

        [Fact]
        public void ConnectReadsSignatureAndVersionAndSwitchesTheCameraOff()
        {
            // The device starts active so the test can see connecting switch it off; with
            // FirmwareMinor left unset, the device reports version 2.18.
            Device.CameraActive = true;
            var camera = new PtyFendeNexDigital();
            Cameras.Add(camera);
            var connected = new ManualResetEventSlim();
            camera.Connected += (sender, e) => connected.Set();

            camera.ConnectTo(Pty.Host);

            Assert.True(connected.IsSet);
            Assert.True(camera.IsConnected);
            Assert.Equal("FendeNex digital", camera.Signature);
            Assert.Equal(new System.Version(2, 18), camera.Version);
            Assert.False(Device.CameraActive);
            Assert.False(Device.LedsOn);
        }

        /// <summary>
        /// With minor 16, claw detection goes from off to on; with minor 18, from on to off. Each
        /// case therefore shows a write rather than a kept value, and the dimming value ends at 14
        /// either way.
        /// </summary>
        [Theory]
        [InlineData(16, false, true)]   // no dimming query before 2.17; claw detection enforced on
        [InlineData(18, true, false)]   // dimming value out of range; claw detection enforced off
        public void InitializationResetsTheLedDimmingAndEnforcesClawDetectionByFirmware(byte minor, bool clawBefore, bool clawAfter)
        {
            Device.FirmwareMinor = minor;
            Device.ClawDetectionActive = clawBefore;
            Device.LedDimValue = 30;

            var camera = Connect();

            Assert.Equal(14, Device.LedDimValue);
            Assert.Equal(clawAfter, Device.ClawDetectionActive);
            Assert.Equal(clawAfter, camera.IsClawDetectionActive);
        }

        [Fact]
        public void SetCameraActiveSwitchesTheCamera()
        {
            var camera = Connect();

            Assert.True(camera.SetCameraActive(true));
            Assert.True(Device.CameraActive);
            Assert.True(camera.SetCameraActive(false));
            Assert.False(Device.CameraActive);
        }

        [Fact]
        public void PickedUpAndPutDownFromTheDeviceRaiseTheirEventsOnceSettled()
        {
            var camera = Connect();
            var events = new List<string>();
            var changed = new AutoResetEvent(false);
            camera.PickedUp += (sender, e) => { lock (events) events.Add("up"); changed.Set(); };
            camera.PutDown += (sender, e) => { lock (events) events.Add("down"); changed.Set(); };

            // A burst ending in put down while put down changes nothing.
            Device.Send((byte)'m', (byte)'M');
            // No event within 500 ms shows that the burst raised nothing.
            Assert.False(changed.WaitOne(500));

            Device.PickUp();
            // Each WaitOne consumes one Set of the AutoResetEvent, so the two waits match the
            // pick-up and the put-down separately.
            Assert.True(changed.WaitOne(Timeout));
            Assert.True(camera.IsPickedUp);
            Device.PutDown();
            Assert.True(changed.WaitOne(Timeout));
            Assert.False(camera.IsPickedUp);
            Assert.Equal(new[] { "up", "down" }, events);
        }

        [Fact]
        public void TheControllerReportsThroughTheCameraInterfaces()
        {
            // Added to Cameras before connecting, so Dispose closes the controller if an assertion
            // in ConnectTo fails.
            var controller = new PtyController();
            Cameras.Add(controller);
            var states = new List<string>();
            controller.ConnectionStateChanged += (sender, e) => { lock (states) states.Add("connected " + e.Connected); };
            var usage = new ManualResetEventSlim();
            ((IFendenexSignalsUsage)controller).UsageChanged += (sender, e) => { lock (states) states.Add("in use " + e.InUse); usage.Set(); };

            controller.ConnectTo(Pty.Host);
            Device.PickUp();

            // The usage event comes only after the pick-up, so the test waits for it before
            // checking the state.
            Assert.True(usage.Wait(Timeout));
            Assert.True(((IFendenexControlDevice)controller).IsConnected);
            Assert.True(((IFendenexSignalsUsage)controller).InUse);
            // The controller reports its firmware as the camera interface's own Version type, not
            // System.Version.
            Assert.Equal(new Evvovik.Camera.OpenInterface.Version(2, 18), ((IFendenexDeviceAttributes)controller).FirmwareVersion);
            // The failed port search raised no ConnectionStateChanged, so the list holds just the
            // connect and the pick-up, in that order.
            Assert.Equal(new[] { "connected True", "in use True" }, states);
        }
    }
}
