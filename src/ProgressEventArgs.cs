using System;
using Ixdalin.CAP.OCP.Data;

namespace Ixdalin.Omneo.FirmwareUploadTool.Upload
{
    /// <summary>
    /// Event data of the progress of an upload
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="componentType">The type of component being uploaded</param>
        /// <param name="hostOrIpAddress">The hostname or IP address of the device</param>
        /// <param name="port">The port on the device</param>
        /// <param name="progress">The progress of the upload in %</param>
        public ProgressEventArgs(OcpComponent componentType, string hostOrIpAddress, int port, double progress)
        {
            m_componentType = componentType;
            m_hostOrIpAddress = hostOrIpAddress;
            m_port = port;
            m_progress = progress;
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
        /// The progress of the upload in %
        /// </summary>
        public double Progress
        {
            get
            {
                return m_progress;
            }
        }

        private readonly OcpComponent m_componentType;
        private readonly string m_hostOrIpAddress;
        private readonly int m_port;
        private readonly double m_progress;
    }
}
