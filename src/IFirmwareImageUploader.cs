using System;
using System.Net;
using Ixdalin.CAP.OCP.Data;

namespace Ixdalin.Omneo.FirmwareUploadTool.Upload
{
    /// <summary>
    /// An uploader of a firmware image to one component of a device, driven step by step by the tool
    /// </summary>
    public interface IFirmwareImageUploader : IDisposable
    {
        /// <summary>
        /// Event to signal the status change of the upload
        /// </summary>
        event EventHandler<UploadEventArgs> UploadStatus;

        /// <summary>
        /// Event to signal the progress of completion of the upload
        /// </summary>
        event EventHandler<ProgressEventArgs> UploadProgress;

        /// <summary>
        /// The type of component the uploader is responsible for uploading
        /// </summary>
        OcpComponent ComponentType { get; }

        /// <summary>
        /// The maximum number of concurrent uploads the uploader can handle
        /// </summary>
        int MaximumConcurrentUploads { get; }

        /// <summary>
        /// Indicator whether Ip version 6 (is true) or version 4 (is false) is used
        /// </summary>
        bool UseIpV6 { get; set; }

        /// <summary>
        /// The hostname or IP address to which to connect
        /// </summary>
        string HostOrIpAddress { get; set; }

        /// <summary>
        /// The port on the device to connect
        /// </summary>
        int Port { get; set; }

        /// <summary>
        /// The local IP address to connect with
        /// </summary>
        IPAddress LocalIPAddress { get; set; }

        /// <summary>
        /// Whether the connection should be via a secure, or insecure connection
        /// </summary>
        bool Secure { get; set; }

        /// <summary>
        /// Sets the binary image to use for the upload.
        /// </summary>
        /// <param name="data">Data being uploaded to the device</param>
        /// <param name="crc">CRC of the data being uploaded to the device</param>
        void SetData(byte[] data, int crc);

        /// <summary>
        /// Executes the next step in the upload process
        /// </summary>
        /// <returns>Whether executing the NEXT Step in the Upload process should be called</returns>
        bool ExecuteUploadStep();
    }
}
