using System;
using System.IO;
using System.IO.Hashing;
using Ixdalin.CAP.OCP;
using Ixdalin.Omneo.FirmwareUploadTool.Upload;
using Ixdalin.Omneo.FirmwareUploadTool.Upload.MCU2;

namespace Example
{
    /// <summary>
    /// Uploads an image file to the MCU2 of a device, as the firmware upload tool does
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Usage: Example IMAGE_FILE HOST PORT [--secure]
        /// </summary>
        /// <returns>0 when the upload is successful, else 1</returns>
        public static int Main(string[] args)
        {
            bool secure = 0 <= Array.IndexOf(args, "--secure");
            string[] arguments = Array.FindAll(args, argument => "--secure" != argument);
            byte[] image = File.ReadAllBytes(arguments[0]);
            FirmwareUploadStatus result = FirmwareUploadStatus.Failed;

            TlsSocketLibrary.GetDefaultLibrary().Initialize();

            using (IFirmwareImageUploader uploader = new MCU2Uploader())
            {
                uploader.HostOrIpAddress = arguments[1];
                uploader.Port = int.Parse(arguments[2]);
                uploader.Secure = secure;
                uploader.UploadStatus += (sender, e) =>
                {
                    Console.WriteLine("Status: {0}", e.Status);
                    result = e.Status;
                };
                uploader.UploadProgress += (sender, e) => Console.WriteLine("Progress: {0:0.#} %", e.Progress);
                uploader.SetData(image, (int)Crc32.HashToUInt32(image));

                while (uploader.ExecuteUploadStep())
                {
                }
            }

            return (FirmwareUploadStatus.Successful == result ? 0 : 1);
        }
    }
}
