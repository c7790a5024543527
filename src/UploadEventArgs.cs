using System;
using Ixdalin.CAP.OCP.Data;

namespace Ixdalin.Omneo.FirmwareUploadTool.Upload
{
    /// <summary>
    /// Event data of a change in the status of an upload
    /// </summary>
    public class UploadEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="componentType">The type of component being uploaded</param>
        /// <param name="hostOrIpAddress">The hostname or IP address of the device</param>
        /// <param name="port">The port on the device</param>
        /// <param name="status">The new status of the upload</param>
        public UploadEventArgs(OcpComponent componentType, string hostOrIpAddress, int port, FirmwareUploadStatus status)
        {
            m_componentType = componentType;
            m_hostOrIpAddress = hostOrIpAddress;
            m_port = port;
            m_status = status;
        }

        /// <summary>
        /// The type of component being uploaded
        /// </summary>
        public OcpComponent ComponentType
        {
            get
            {
                return m_componentType;
            }
        }

        /// <summary>
        /// The hostname or IP address of the device
        /// </summary>
        public string HostOrIpAddress
        {
            get
            {
                return m_hostOrIpAddress;
            }
        }

        /// <summary>
        /// The port on the device
        /// </summary>
        public int Port
        {
            get
            {
                return m_port;
            }
        }

        /// <summary>
        /// The new status of the upload
        /// </summary>
        public FirmwareUploadStatus Status
        {
            get
            {
                return m_status;
            }
        }

        private readonly OcpComponent m_componentType;
        private readonly string m_hostOrIpAddress;
        private readonly int m_port;
        private readonly FirmwareUploadStatus m_status;
    }
}
