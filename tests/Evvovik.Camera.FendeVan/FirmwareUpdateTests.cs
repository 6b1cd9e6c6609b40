/*
 * Builds firmware image files byte by byte, checks that Image reads their header, and checks that
 * Image rejects bad files with its own exceptions. Two tests then drive a simulated camera. The
 * controller switches it to the boot loader, SimulatedFendeVanBootLoader connects to it, and
 * WriteImageAsync reports progress, completion or failure through events that the tests wait on
 * with ManualResetEventSlim. Afterwards the flash is read back from the simulated device to see
 * what was written.
 */
namespace Evvovik.Tests.Camera.FendeVan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Evvovik.Camera.FendeVan;
    using Evvovik.Camera.OpenInterface.Control;
    using Evvovik.Stubs.FendeVanDevice;
    using Xunit;

    public class FirmwareUpdateTests
    {
        /// <summary>
        /// Flash address of the single record; the written data is read back relative to it.
        /// </summary>
        private const uint Address = 0x00010000;
        // 4996 data bytes and the record's 8 bytes before them fill whole six-byte write packets.
        private static readonly byte[] Payload = Enumerable.Range(0, 4996).Select(i => (byte)(i * 7)).ToArray();

        /// <summary>
        /// Writes an image file: description, header (version 2.5, device type 1, release date
        /// 9 March 2021, serial), one flash record at byte 1086, and the byte-sum checksum.
        /// </summary>
        private static string MakeImage(uint serial = 0, bool corrupt = false)
        {
            // 1086 zero bytes hold the description from byte 0 and the header from byte 1000; the
            // record follows at byte 1086.
            var bytes = new List<byte>(new byte[1086]);
            var description = System.Text.Encoding.ASCII.GetBytes("Test firmware");
            for (var i = 0; i < description.Length; i++)
                bytes[i] = description[i];
            // Version major 2 and minor 5, then device type 1.
            bytes[1000] = 2; bytes[1001] = 5; bytes[1002] = 1;
            // Release date as day, month and two-digit year: 9, 3, 21 gives 9 March 2021.
            bytes[1003] = 9; bytes[1004] = 3; bytes[1005] = 21;
            // Serial written big-endian: 654321 is 0x0009FBF1, stored as 00 09 FB F1; serial 0
            // leaves four zero bytes.
            bytes[1006] = (byte)(serial >> 24); bytes[1007] = (byte)(serial >> 16); bytes[1008] = (byte)(serial >> 8); bytes[1009] = (byte)serial;
            // Record layout: 4-byte address, 4 zero bytes, 4-byte length, then the data.
            bytes.AddRange(BigEndian(Address));
            bytes.AddRange(new byte[4]);
            bytes.AddRange(BigEndian((uint)Payload.Length));
            bytes.AddRange(Payload);
            // The checksum is the sum of every byte before it, appended big-endian; corrupt adds 1
            // so that it no longer matches.
            var sum = (uint)bytes.Sum(b => (long)b) + (corrupt ? 1u : 0u);
            bytes.AddRange(BigEndian(sum));
            var path = Path.Combine(Path.GetTempPath(), "fw" + Guid.NewGuid().ToString("N") + ".img");
            File.WriteAllBytes(path, bytes.ToArray());
            return path;
        }

        private static byte[] BigEndian(uint value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        [Fact]
        public void ImageFileLoadsWithItsHeader()
        {
            // Serial 654321 comes back as the text "654321", while an image with serial 0 has a
            // null SerialNumber, as the last assert checks.
            var path = MakeImage(serial: 654321);
            var image = new Image(path);
            Assert.Equal(new Evvovik.Camera.OpenInterface.Version(2, 5), image.Version);
            Assert.Equal(1, image.DeviceType);
            Assert.Equal("654321", image.SerialNumber);
            Assert.Equal(new DateTime(2021, 3, 9), image.ReleaseDate);
            Assert.StartsWith("2.5-654321 as of ", image.ToString());
            Assert.EndsWith("@" + path, image.ToString());
            Assert.Null(new Image(MakeImage()).SerialNumber);
        }

        [Fact]
        public void BadImagesFailWithTheCodesOwnErrors()
        {
            // A checksum that is off by one must give a fully formatted message, with no "{0}"
            // left in it.
            var corrupt = Assert.Throws<BadImageFormatException>(() => new Image(MakeImage(corrupt: true)));
            Assert.Contains("does not have a valid boot loader image format", corrupt.Message);
            Assert.DoesNotContain("{0}", corrupt.Message);

            var shortFile = Path.Combine(Path.GetTempPath(), "fw" + Guid.NewGuid().ToString("N") + ".img");
            // 100 bytes is shorter than the header's offset of 1000, so Image cannot read a
            // header.
            File.WriteAllBytes(shortFile, new byte[100]);
            Assert.Throws<BadImageFormatException>(() => new Image(shortFile));

            Assert.Throws<FileNotFoundException>(() => new Image(shortFile + ".missing"));
            var locked = MakeImage();
            // The file is held open with FileShare.None, so Image cannot open it and throws
            // FileLoadException rather than FileNotFoundException.
            using (new FileStream(locked, FileMode.Open, FileAccess.Read, FileShare.None))
                Assert.Throws<FileLoadException>(() => new Image(locked));
            var empty = Assert.Throws<ArgumentException>(() => new Image(""));
            Assert.Contains("must not be the empty string", empty.Message);
        }

        [Fact]
        public void CameraSwitchesToTheBootLoaderWhichWritesTheImageToCompletion()
        {
            var device = new SimulatedFendeVanDevice { SerialNumber = 654321 };
            var image = new Image(MakeImage(serial: 654321));
            using (var controller = FendeVanControllerTests.Connect(device))
            using (var loader = new SimulatedFendeVanBootLoader(device, null))
            {
                var reconnected = new ManualResetEventSlim();
                // After the switch, the loader's connection is polled up to 100 × 50 ms, about 5
                // s.
                Assert.True(((IFendenexFirmwareUpdate)controller).ActivateBootLoader());
                for (var i = 0; i < 100 && !loader.IsConnected; i++)
                    Thread.Sleep(50);
                Assert.True(loader.IsConnected);
                ((IFendenexControlDevice)controller).ConnectionStateChanged += (s, e) => { if (e.Connected) reconnected.Set(); };

                var progress = new List<int>();
                var completed = new ManualResetEventSlim();
                Exception failure = null;
                // Locked because the handler and the asserts below can run on different threads.
                loader.WriteImageProgressChanged += (s, e) => { lock (progress) progress.Add(e.ProgressPercentage); };
                loader.WriteImageCompleted += (s, e) => completed.Set();
                // A failure also sets completed, so the wait ends either way, and failure is then
                // checked for null.
                loader.WriteImageFailed += (s, e) => { failure = e.Exception; completed.Set(); };

                loader.WriteImageAsync(image, null);
                Assert.True(completed.Wait(20000));
                Assert.Null(failure);
                Assert.False(loader.IsWritingImage);
                lock (progress)
                {
                    // The last report must be 100, and there must be more than 10 distinct values,
                    // so progress was reported along the way and not only at the end.
                    Assert.Equal(100, progress.Last());
                    Assert.True(progress.Distinct().Count() > 10);
                }
                // The record is written and nothing past it (erased flash reads 0xFF).
                Assert.Equal(Payload.Concat(new byte[] { 0xFF }), device.ReadFlash(Address + 8, Payload.Length + 1));

                // After the end packet the camera comes back and the controller initializes again.
                Assert.True(reconnected.Wait(10000));
                // The serial number is read through the controller after it has initialized again.
                Assert.Equal("654321", ((IFendenexDeviceAttributes)controller).SerialNumber);
            }
        }

        [Fact]
        public void ImageBoundToAnotherCameraFailsWithSerialMismatch()
        {
            var device = new SimulatedFendeVanDevice { SerialNumber = 111 };
            using (var controller = FendeVanControllerTests.Connect(device))
            using (var loader = new SimulatedFendeVanBootLoader(device, null))
            {
                // With AutoConnect off, this test does not wait for the controller to come back.
                controller.AutoConnect = false;
                Assert.True(controller.ActivateBootLoader());
                for (var i = 0; i < 100 && !loader.IsConnected; i++)
                    Thread.Sleep(50);

                var failed = new ManualResetEventSlim();
                Exception failure = null;
                loader.WriteImageFailed += (s, e) => { failure = e.Exception; failed.Set(); };
                // The image is bound to serial 222, while the device has serial 111.
                loader.WriteImageAsync(new Image(MakeImage(serial: 222)), null);

                Assert.True(failed.Wait(10000));
                // The loader's error code is carried in the exception's Data under this key.
                Assert.Equal(1008, (int)failure.Data["RalvefenFirmwareUpdateErrorCode"]);
                Assert.False(loader.IsWritingImage);
                // Both bytes at Address are still erased (0xFF), so nothing was written.
                Assert.Equal(new byte[] { 0xFF, 0xFF }, device.ReadFlash(Address, 2));
            }
        }
    }
}
