/*
 * Drives MCU2Uploader end to end against an MCU2Device that serves a loopback TCP listener and
 * writes what it receives to a temp file. Each test builds an image, may start the device, and
 * then calls Upload. Upload sets up the uploader, records its status and progress events, passes
 * in the data with SetData and calls ExecuteUploadStep until it returns false. The assertions
 * check the status sequence, the progress values and the file the device kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Hashing;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DeviceStandIn;
using Ixdalin.CAP.OCP;
using Ixdalin.Omneo.FirmwareUploadTool.Upload;
using Ixdalin.Omneo.FirmwareUploadTool.Upload.MCU2;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Uploads through MCU2Uploader to the device stand-in on a free loopback port
    /// </summary>
    public class MCU2UploaderTests
    {
        public MCU2UploaderTests()
        {
            // xUnit builds a new instance for each test, so this runs before every uploader is
            // created, including the secure ones.
            TlsSocketLibrary.GetDefaultLibrary().Initialize();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void UploadReachesTheDevice(bool secure)
        {
            byte[] image = MakeImage();
            int port;
            string devicePath = StartDevice(secure, out port);
            List<double> progress = new List<double>();

            // The unsigned CRC is cast to int without checks, so values above int.MaxValue wrap to
            // negative numbers.
            List<FirmwareUploadStatus> statuses = Upload(image, (int)Crc32.HashToUInt32(image), port, secure, progress);

            Assert.Equal(new[] { FirmwareUploadStatus.Connecting, FirmwareUploadStatus.Successful }, statuses);
            // The image is 1636 bytes, which is three 512-byte packets and 100 more. The test
            // expects five progress reports: the fourth is 80 to six decimal places and the last
            // is exactly 100.
            Assert.Equal(5, progress.Count);
            Assert.Equal(80, progress[3], 6);
            Assert.Equal(100, progress[4]);
            Assert.Equal(image, File.ReadAllBytes(devicePath));
        }

        [Fact]
        public void EmptyImageFailsWithoutConnecting()
        {
            // An empty image with a zero CRC must fail before any Connecting status, so the port
            // needs no listener.
            Assert.Equal(new[] { FirmwareUploadStatus.Failed }, Upload(new byte[0], 0, FreePort(), false, new List<double>()));
        }

        [Fact]
        public void NothingListeningFails()
        {
            byte[] image = MakeImage();

            List<FirmwareUploadStatus> statuses = Upload(image, (int)Crc32.HashToUInt32(image), FreePort(), false, new List<double>());

            Assert.Equal(new[] { FirmwareUploadStatus.Connecting, FirmwareUploadStatus.Failed }, statuses);
        }

        [Fact]
        public void WrongCrcFailsAndTheDeviceKeepsNoImage()
        {
            byte[] image = MakeImage();
            int port;
            string devicePath = StartDevice(false, out port);

            // Adding one in unchecked arithmetic gives a CRC that cannot match this image.
            List<FirmwareUploadStatus> statuses = Upload(image, (int)Crc32.HashToUInt32(image) + 1, port, false, new List<double>());

            Assert.Equal(new[] { FirmwareUploadStatus.Connecting, FirmwareUploadStatus.Failed }, statuses);
            Assert.False(File.Exists(devicePath));
        }

        /// <summary>
        /// An image of three full packets and a part of one
        /// </summary>
        private static byte[] MakeImage()
        {
            byte[] image = new byte[3 * 512 + 100];
            // The fixed seed makes every run upload the same bytes.
            new Random(7).NextBytes(image);
            return image;
        }

        private static string StartDevice(bool secure, out int port)
        {
            // A fresh GUID name keeps parallel tests from sharing a device file.
            string devicePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
            MCU2Device device = new MCU2Device(devicePath, secure);
            // Port 0 lets the OS choose a free port, which is read back after Start.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Serve runs on a task that is not awaited, so the listener stays open while Upload
            // runs on this thread.
            Task.Run(() => device.Serve(listener));
            return devicePath;
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener leaves a port number that nothing is listening on.
            listener.Stop();
            return port;
        }

        private static List<FirmwareUploadStatus> Upload(byte[] image, int crc, int port, bool secure, List<double> progress)
        {
            List<FirmwareUploadStatus> statuses = new List<FirmwareUploadStatus>();

            using (IFirmwareImageUploader uploader = new MCU2Uploader())
            {
                uploader.HostOrIpAddress = "localhost";
                uploader.Port = port;
                uploader.Secure = secure;
                uploader.UploadStatus += (sender, e) => statuses.Add(e.Status);
                uploader.UploadProgress += (sender, e) => progress.Add(e.Progress);
                uploader.SetData(image, crc);

                // Each call does one step, and the upload ends when a call returns false.
                while (uploader.ExecuteUploadStep())
                {
                }
            }

            return statuses;
        }
    }
}
