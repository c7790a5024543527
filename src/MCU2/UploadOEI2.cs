using System;
using System.Net;
using Ixdalin.CAP.OCP;
using Ixdalin.Omneo.Helpers;
using Oca.HostInterface.Interfaces;
using Ixdalin.CAP.OCP.Data;
using Ixdalin.CAP.OCP.Proxies;



namespace Ixdalin.Omneo.FirmwareUploadTool.Upload.MCU2
{
    /// <summary>
    /// Proxy for the MCU2 firmware manager over one session. Every method sends one command, and
    /// all of them except EndMCU2ImageUpdate also read the device's answer.
    /// </summary>
    internal sealed class MCU2FirmwareManagerProxy : OcpFirmwareManagerProxy
    {
        public MCU2FirmwareManagerProxy(SessionID sessionID) : base(sessionID, false, false) { }

        /// <summary>
        /// State byte reported by the device through GetState. The answered byte is cast to these
        /// values as it stands.
        /// </summary>
        public enum OcpMCU2FirmwareManagerState
        {
            STATUS_UPDATING = 0x40,
            STATUS_ERROR = 0x41,
            STATUS_RESET = 0x42,
            STATUS_READY = 0x43,
            STATUS_RECEIVED = 0x44,
            STATUS_OPERATIONAL = 0x45
        }

        public OcpStatus BeginMCU2ImageUpdate()
        {
            // A one-byte zero payload, the same form that GetState and EndMCU2ImageUpdate write
            // explicitly.
            byte[] dataToSend = new Byte[1];
            OcpMethodID methodID = new OcpMethodID(MCU2FIRMWAREMANAGER_CLASSID, MCU2FIRMWAREMANAGER_BEGINMCU2IMAGEUPDATE_METHODID);
            byte[] dataReceived = null;

            return SendCommandWithResponse(methodID, dataToSend, out dataReceived);
        }

        public bool AddMCU2ImageData(uint id, byte[] data)
        {
            // The header is 7 bytes: a leading byte of 3 for the three fields that follow, the
            // 4-byte packet id and the 2-byte length. A 512-byte packet gives a 519-byte payload.
            byte[] dataToSend = new Byte[7 + data.Length];
            byte[] dataReceived = null;
            NetworkBinaryWriter writer = new NetworkBinaryWriter(dataToSend);
            writer.Write((byte)3);
            writer.Write(id);
            // The length is narrowed to 16 bits, so a packet must stay below 65536 bytes; the
            // uploader never passes more than 512.
            writer.Write((ushort)data.Length);
            writer.Write(data, 0, data.Length);

            /* Use asynchronous send and wait for response*/
            OcpMethodID methodID = new OcpMethodID(MCU2FIRMWAREMANAGER_CLASSID, MCU2FIRMWAREMANAGER_ADDMCU2IMAGEDATA_METHODID);

            OcpStatus status = SendCommandWithResponse(methodID, dataToSend, out dataReceived);

            if (OcpStatus.STATUS_SUCCESS == status)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public OcpStatus VerifyMCU2Image(UInt32 crc)
        {
            // 5 bytes: a leading byte of 1 for the single field, then the 4-byte CRC.
            byte[] dataToSend = new Byte[5];
            NetworkBinaryWriter writer = new NetworkBinaryWriter(dataToSend);
            writer.Write((byte)1);
            writer.Write(crc);

            OcpMethodID methodID = new OcpMethodID(MCU2FIRMWAREMANAGER_CLASSID, MCU2FIRMWAREMANAGER_VERIFYMCU2IMAGE_METHODID);
            byte[] dataReceived = null;

            return SendCommandWithResponse(methodID, dataToSend, out dataReceived);
        }

        public bool EndMCU2ImageUpdate()
        {
            // Unlike the other commands, this one uses SendCommand, so no answer data is read.
            OcpMethodID methodID = new OcpMethodID(MCU2FIRMWAREMANAGER_CLASSID, MCU2FIRMWAREMANAGER_ENDMCU2IMAGEUPDATE_METHODID);
            byte[] dataToSend = new Byte[1];
            NetworkBinaryWriter writer = new NetworkBinaryWriter(dataToSend);
            writer.Write((byte)0);


            /* Use asynchronous send and wait for response*/
            return SendCommand(methodID, dataToSend);
        }

        public OcpMCU2FirmwareManagerState GetState()
        {
            // STATUS_ERROR also stands for a failed request. A lost answer therefore reads as "not
            // yet in the awaited state", and the caller keeps polling until its own timeout.
            OcpMCU2FirmwareManagerState retVal = OcpMCU2FirmwareManagerState.STATUS_ERROR;
            OcpMethodID methodID = new OcpMethodID(MCU2FIRMWAREMANAGER_CLASSID, GET_STATE);
            byte[] dataToSend = new Byte[1];
            byte[] dataReceived = null;

            NetworkBinaryWriter writer = new NetworkBinaryWriter(dataToSend);
            writer.Write((byte)0);

            OcpStatus status = SendCommandWithResponse(methodID, dataToSend, out dataReceived);

            if (OcpStatus.STATUS_SUCCESS == status)
            {
                // The state is the second byte of the answer; the first byte is not examined here.
                retVal = (OcpMCU2FirmwareManagerState)dataReceived[1];
            }

            return retVal;
        }

        private const byte MCU2FIRMWAREMANAGER_BEGINMCU2IMAGEUPDATE_METHODID = 60;
        private const byte MCU2FIRMWAREMANAGER_ADDMCU2IMAGEDATA_METHODID = 61;
        private const byte MCU2FIRMWAREMANAGER_VERIFYMCU2IMAGE_METHODID = 62;
        private const byte MCU2FIRMWAREMANAGER_ENDMCU2IMAGEUPDATE_METHODID = 63;
        private const byte GET_STATE = 64;

        /// <summary>
        /// The class ID is the one inherited from the base proxy; only the method IDs 60 to 64 are
        /// specific to MCU2.
        /// </summary>
        private static readonly OcpClassID MCU2FIRMWAREMANAGER_CLASSID = ClassID;

    }

    /// <summary>
    /// Uploads one image to the MCU2 component as a state machine. Each ExecuteUploadStep call runs
    /// one step, and a polling step leaves the state unchanged until the device answers or a
    /// timeout passes.
    /// </summary>
    public class MCU2Uploader : BaseClass, IFirmwareImageUploader
    {
        #region Private Constants
        /// <summary>
        /// Name of the object
        /// </summary>
        private const string OBJECT_NAME = "MCU2Uploader";

        /// <summary>
        /// The maximum number of bytes that can be sent in a packet
        /// </summary>
        private const UInt32 MAX_NUMBER_OF_BYTES_PER_PACKET = 512;

        /// <summary>
        /// The percent of the total progress that the download itself, as opposed to connecting to the uploader, and 
        /// finalizing the upload
        /// </summary>
        private const double DATA_TRANSPORT_PROGRESS_PART = .80;

        /// <summary>
        /// The length of time to wait for the OEI to update into the updating state
        /// </summary>
        private const int WAIT_UPDATING_TIME_OUT = 120000;

        /// <summary>
        /// The length of time to wait for the OEI to ack a packet of data
        /// </summary>
        private const int WAIT_RECEIVED_TIME_OUT = 20000;

        /// <summary>
        /// The length of time to wait for adding image data
        /// </summary>
        private const int ADD_DATA_TIME_OUT = 600000;

        /// <summary>
        /// The length of time to wait for the OEI to move into the operational state
        /// </summary>
        private const int WAIT_OPERATIONAL_TIME_OUT = 60000;
        #endregion

        #region Public members
        /// <summary>
        /// Event to signal the status change of the upload
        /// </summary>
        public event EventHandler<UploadEventArgs> UploadStatus;

        /// <summary>
        /// Event to signal the progress of completion of the upload
        /// </summary>
        public event EventHandler<ProgressEventArgs> UploadProgress;

        /// <summary>
        /// The type of component the class is responsible for uploading
        /// </summary>
        public OcpComponent ComponentType
        {
            // Like every public member here, this throws ObjectDisposedException once Dispose has
            // run.
            get
            {
                if (!Disposed)
                {
                    return (OcpComponent)OcpComponent_MCU2;
                }
                else
                {
                    throw new ObjectDisposedException(OBJECT_NAME);
                }
            }
        }

        /// <summary>
        /// The maximum number of concurrent uploads the Uploader can handle
        /// </summary>
        public int MaximumConcurrentUploads
        {
            get
            {
                if (!Disposed)
                {
                    // This uploader sets no limit of its own on parallel uploads.
                    return Int32.MaxValue;
                }
                else
                {
                    throw new ObjectDisposedException(OBJECT_NAME);
                }
            }
        }

        /// <summary>
        /// Indicator whether Ip version 6 (is true) or version 4 (is false) is used
        /// </summary>
        public bool UseIpV6
        {
            get
            {
                if (!Disposed)
                {
                    return m_useIpV6;
                }
                else
                {
                    throw new ObjectDisposedException(OBJECT_NAME);
                }
            }
            set
            {
                if (!Disposed)
                {
                    m_useIpV6 = value;
                }
                else
                {
                    throw new ObjectDisposedException(OBJECT_NAME);
                }
            }
        }

        /// <summary>
        /// The hostname or IP address to which to connect
        /// </summary>
        public string HostOrIpAddress
        {
            get
            {
                if (!Disposed)
                {
                    return m_hostOrIpAddress;
                }
                else
                {
                    throw new ObjectDisposedException(OBJECT_NAME);
                }
            }
            set
            {
                if (!Disposed)
                {
                    m_hostOrIpAddress = value;
                }
                else
                {
                    throw new ObjectDisposedException(OBJECT_NAME);
                }
            }
        }

        /// <summary>
        /// The port on the device to connect 
        /// </summary>
        public int Port
        {
            get
            {
                if (!Disposed)
                {
                    return m_port;
                }
                else
                {
                    throw new ObjectDisposedException(OBJECT_NAME);
                }
            }
            set
            {
                if (!Disposed)
                {
                    m_port = value;
                }
                else
                {
                    throw new ObjectDisposedException(OBJECT_NAME);
                }
            }
        }

        /// <summary>
        /// The local IP address to connect with
        ///
        /// Needed in case of multiple network interfaces on the local system.
        /// </summary>
        public IPAddress LocalIPAddress
        {
            get
            {
                if (!Disposed)
                {
                    return m_localIPAddress;
                }
                else
                {
                    throw new ObjectDisposedException(OBJECT_NAME);
                }
            }
            set
            {
                if (!Disposed)
                {
                    m_localIPAddress = value;
                }
                else
                {
                    throw new ObjectDisposedException(OBJECT_NAME);
                }
            }
        }

        /// <summary>
        /// Whether the connection should be via a secure, or insecure connection
        /// </summary>
        public bool Secure
        {
            get
            {
                if (!Disposed)
                {
                    return m_secure;
                }
                else
                {
                    throw new ObjectDisposedException(OBJECT_NAME);
                }
            }
            set
            {
                if (!Disposed)
                {
                    m_secure = value;
                }
                else
                {
                    throw new ObjectDisposedException(OBJECT_NAME);
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Default Constructor
        /// </summary>
        public MCU2Uploader()
        {
        }

        /// <summary>
        /// Sets the binary image to use for the upload.
        /// </summary>
        /// <param name="data">Data being uploaded to the device</param>
        /// <param name="crc">CRC of the data being uploaded to the device</param>
        public void SetData(byte[] data, int crc)
        {
            if (!Disposed)
            {
                // The array is kept by reference, so changing it before the last packet is sent
                // changes what goes to the device.
                m_data = data;
                // The cast keeps the bit pattern, so a crc of -1 is sent as 0xFFFFFFFF.
                m_crc = (UInt32)crc;
            }
            else
            {
                throw new ObjectDisposedException(OBJECT_NAME);
            }
        }

        /// <summary>
        /// Executes the next step in the upload process
        /// </summary>
        /// <returns>Whether executing the NEXT Step in the Upload process should be called</returns>
        public bool ExecuteUploadStep()
        {
            if (!Disposed)
            {
                // Every state except Finished asks for another call; callers loop until this
                // returns false.
                bool returnValue = true;

                switch (m_uploadState)
                {
                    // Idle only advances the state, so the first call does no work and the
                    // parameters are checked on the second call.
                    case UploadState.Idle:
                        m_uploadState = UploadState.CheckParameters;
                        break;

                    case UploadState.CheckParameters:
                        CheckParameters();
                        break;

                    case UploadState.Connecting:
                        Connect();
                        break;

                    case UploadState.Starting:
                        Start();
                        break;

                    case UploadState.WaitingForStateUpdating:
                        WaitForStateUpdating();
                        break;

                    case UploadState.SendingData:
                        SendData();
                        break;

                    case UploadState.VerifyingData:
                        VerifyData();
                        break;

                    case UploadState.WaitForStateOperational:
                        WaitForOperational();
                        break;

                    case UploadState.WaitForStatusReceived:
                        WaitForStatusReceived();
                        break;

                    case UploadState.Ending:
                        End();
                        break;

                    // Finished is never left. Further calls raise the final status again and keep
                    // returning false.
                    case UploadState.Finished:
                        Finish();
                        returnValue = false;
                        break;
                }

                return returnValue;
            }
            else
            {
                throw new ObjectDisposedException(OBJECT_NAME);
            }
        }
        #endregion

        #region Protected methods

        /// <summary>
        /// The proxy is disposed only through Dispose(); from a finalizer it is just dropped. The
        /// session is not disconnected here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!Disposed)
                {
                    // Free managed resources
                    if (disposing)
                    {
                        if (null != m_firmwareManagerProxy)
                        {
                            m_firmwareManagerProxy.Dispose();
                        }
                    }

                    if (null != m_firmwareManagerProxy)
                    {
                        m_firmwareManagerProxy = null;
                    }
                }
            }
            finally
            {
                // Call base class
                base.Dispose(disposing);
            }
        }
        #endregion

        #region Private methods
        private void CheckParameters()
        {
            bool continueUpload = true;

            // A null or empty image fails before any connection is made, so Finish reports Failed
            // without End running.
            if (null == m_data || 0 == m_data.Length)
            {
                OcfHostInterface.LogWarning("No data to be sent to {0}:{1} for component {2}", HostOrIpAddress, Port, ComponentType);
                continueUpload = false;
            }

            // The TLS library is required even when Secure is false.
            if (continueUpload && !TlsSocketLibrary.GetDefaultLibrary().Initialized)
            {
                OcfHostInterface.LogError("TLS Socket library not initialized.");
                continueUpload = false;
            }

            if (continueUpload)
            {
                // Notify other that we are starting
                NotifyUploadStatus(FirmwareUploadStatus.Connecting);

                // Move to next state
                m_uploadState = UploadState.Connecting;
            }
            else
            {
                m_bFailed = true;
                m_uploadState = UploadState.Finished;
            }
        }


        private void Connect()
        {
            // Start connection
            OcfHostInterface.LogInfo("Trying to make a{0} connection to {1}:{2}", (Secure ? " secure" : "n insecure"), HostOrIpAddress, Port);

            // Port is narrowed to 16 bits, so a value outside 0..65535 wraps; for example, 70000
            // becomes 4464.
            m_sessionID = OcpCommandHandlerController.Instance.Connect(
                HostOrIpAddress,
                (ushort)Port,
                Secure,
                false,
                null
                );

            // Only SessionID.INVALID counts as a failed connection. Nothing is open yet, so the
            // state goes straight to Finished.
            if (SessionID.INVALID != m_sessionID)
            {
                OcfHostInterface.LogInfo("Connected to {0}:{1}", HostOrIpAddress, Port);

                // Move to next state
                m_uploadState = UploadState.Starting;
            }
            else
            {
                m_bFailed = true;
                m_uploadState = UploadState.Finished;
            }
        }

        private void Start()
        {
            // The proxy is bound to the session just opened; End disposes it.
            m_firmwareManagerProxy = new MCU2FirmwareManagerProxy(m_sessionID);

            OcfHostInterface.LogInfo("Starting {0} upload to {1}:{2}", ComponentType, HostOrIpAddress, Port);
            OcpStatus status = m_firmwareManagerProxy.BeginMCU2ImageUpdate();

            if (OcpStatus.STATUS_SUCCESS == status)
            {
                m_uploadState = UploadState.WaitingForStateUpdating;
            }
            else
            {
                m_bFailed = true;
                m_uploadState = UploadState.Finished;

                OcfHostInterface.LogError("Starting upload {0} on {1}:{2} failed", ComponentType, HostOrIpAddress, Port);
            }
        }

        private void WaitForStateUpdating()
        {
            // Keep track of when the waiting began
            if (DateTime.MinValue == m_startWaitUpdatingTime)
            {
                // DateTime.MinValue marks a timer not yet started. This timer is never cleared, so
                // the 120000 ms are counted from the first poll of this uploader.
                m_startWaitUpdatingTime = DateTime.Now;
            }

            DateTime currentTime = DateTime.Now;
            TimeSpan span = currentTime - m_startWaitUpdatingTime;

            // A lost session, or 120000 ms without STATUS_UPDATING, goes straight to Finished
            // without running End.
            if (OcpCommandHandlerController.Instance.IsSessionIDValid(m_sessionID) &&
                span.TotalMilliseconds <= WAIT_UPDATING_TIME_OUT)
            {
                MCU2FirmwareManagerProxy.OcpMCU2FirmwareManagerState ocpFirmwareImageManagerState = m_firmwareManagerProxy.GetState();

                if (MCU2FirmwareManagerProxy.OcpMCU2FirmwareManagerState.STATUS_UPDATING == ocpFirmwareImageManagerState)
                {
                    OcfHostInterface.LogInfo("Device state on {0}:{1} now {2}", HostOrIpAddress, Port,
                        ocpFirmwareImageManagerState);

                    m_uploadState = UploadState.SendingData;
                }
                else if(ocpFirmwareImageManagerState== MCU2FirmwareManagerProxy.OcpMCU2FirmwareManagerState.STATUS_RESET)
                {
                    // RESET pauses 2 s before the next poll. Any other state is polled again at
                    // once on the next call.
                    System.Threading.Thread.Sleep(2000);
                }
            }
            else
            {
                m_bFailed = true;
                m_uploadState = UploadState.Finished;
                OcfHostInterface.LogError("Device not in updating state to upload {0} on {1}:{2}",
                    ComponentType, HostOrIpAddress, Port);
            }
        }

        private void SendData()
        {
            if (OcpCommandHandlerController.Instance.IsSessionIDValid(m_sessionID))
            {
                // For example, a 1300-byte image goes out as packets 1, 2 and 3 of 512, 512 and
                // 276 bytes.
                m_bytesToSend = (UInt32)(m_data.Length - m_bytesSent);

                if (MAX_NUMBER_OF_BYTES_PER_PACKET < m_bytesToSend)
                {
                    m_bytesToSend = MAX_NUMBER_OF_BYTES_PER_PACKET;
                }

                byte[] buffer = new byte[m_bytesToSend];

                Array.Copy(m_data, m_bytesSent, buffer, 0, m_bytesToSend);

                // Packet ids start at 1 and rise by one for each packet sent, whether or not it is
                // later acknowledged.
                m_packetNumber++;
                bool result = m_firmwareManagerProxy.AddMCU2ImageData(m_packetNumber, buffer);
                if (!result)
                {
                    m_bFailed = true;
                    // A failed send goes to Ending, so the session is closed before Finish reports
                    // Failed.
                    m_uploadState = UploadState.Ending;

                    OcfHostInterface.LogError("Could not asynchrously send out packet {0} for {1} to {2}:{3}", m_packetNumber,
                    ComponentType, HostOrIpAddress, Port);

                    m_startAddImageDataCommandTime = DateTime.MinValue;
                }
                else
                {
                    // m_bytesSent is not advanced yet; it grows only once the device reports
                    // STATUS_RECEIVED for this packet.
                    m_uploadState = UploadState.WaitForStatusReceived;
                }
            }
            else
            {
                m_bFailed = true;
                m_uploadState = UploadState.Ending;
                OcfHostInterface.LogError("Time out sending packet {0} for {1} to {2}:{3}", m_packetNumber,
                    ComponentType, HostOrIpAddress, Port);

                m_startAddImageDataCommandTime = DateTime.MinValue;
            }

        }

        private void WaitForStatusReceived()
        {
            // Keep track of when the waiting began
            if (DateTime.MinValue == m_startWaitReceivedTime)
            {
                // The 20000 ms ack timeout applies per packet: the start time is cleared before
                // each further packet, but not after the last one.
                m_startWaitReceivedTime = DateTime.Now;
            }

            DateTime currentTime = DateTime.Now;
            TimeSpan span = currentTime - m_startWaitReceivedTime;

            if (OcpCommandHandlerController.Instance.IsSessionIDValid(m_sessionID) &&
                span.TotalMilliseconds <= WAIT_RECEIVED_TIME_OUT)
            {
                MCU2FirmwareManagerProxy.OcpMCU2FirmwareManagerState ocpFirmwareImageManagerState = m_firmwareManagerProxy.GetState();
                
                // Any state other than STATUS_RECEIVED means the packet is not acknowledged yet,
                // and the next call polls again without a pause.
                if (MCU2FirmwareManagerProxy.OcpMCU2FirmwareManagerState.STATUS_RECEIVED == ocpFirmwareImageManagerState)
                {
                    m_bytesSent += (int)m_bytesToSend;
                    // Data transfer fills 80% of the progress. For example, 1024 of 1300 bytes
                    // gives 1024 * 100 * 0.8 / 1300 ≈ 63.0. Finish covers the last 20% with a jump
                    // to 100.
                    NotifyUploadProgress(((double)m_bytesSent * 100) * DATA_TRANSPORT_PROGRESS_PART / m_data.Length);
                    // Equality is enough to end the loop because each packet is capped at the
                    // bytes left, so m_bytesSent never passes m_data.Length.
                    if (m_bytesSent == m_data.Length)
                    {
                        m_uploadState = UploadState.VerifyingData;
                    }
                    else
                    {
                        m_uploadState = UploadState.SendingData;
                        m_startWaitReceivedTime = DateTime.MinValue;
                    }
                }
            }
            else
            {
                m_bFailed = true;
                // An ack timeout goes straight to Finished, skipping End.
                m_uploadState = UploadState.Finished;
                OcfHostInterface.LogError("Failed to receive ack for packet {0} ", m_packetNumber);
            }
        }

        private void VerifyData()
        {
            OcfHostInterface.LogInfo("Verifying {0} image on {1}:{2}", ComponentType, HostOrIpAddress, Port);
            // The CRC is the value given to SetData; this side computes none.
            OcpStatus result = m_firmwareManagerProxy.VerifyMCU2Image(m_crc);

            if (OcpStatus.STATUS_SUCCESS != result)
            {
                m_bFailed = true;
                OcfHostInterface.LogError("Verification of {0} for {1} to {2}:{3} failed. Result = {4}",
                    ComponentType,
                    ComponentType,
                    HostOrIpAddress,
                    Port,
                    result
                    );
            }

            // A failed verification is still followed by the wait for STATUS_OPERATIONAL.
            // m_bFailed is already set, so Finish reports Failed.
            m_uploadState = UploadState.WaitForStateOperational;

        }

        private void WaitForOperational()
        {
            // This time is taken before the start time is set, so the first poll sees a span of
            // zero or less and always polls.
            DateTime currentTime = DateTime.Now;

            // Keep track of when the waiting began
            if (DateTime.MinValue == m_startOperationalTime)
            {
                m_startOperationalTime = DateTime.Now;
            }

            // The wait lasts 60000 ms in all, with a 3 s pause after each poll that does not
            // return STATUS_OPERATIONAL.
            if (((currentTime - m_startOperationalTime).TotalMilliseconds) <= WAIT_OPERATIONAL_TIME_OUT)
            {
                if (SessionID.INVALID != m_sessionID)
                {
                    // A fresh proxy is made on every poll over the same session.
                    m_firmwareManagerProxy = new MCU2FirmwareManagerProxy(m_sessionID);
                    MCU2FirmwareManagerProxy.OcpMCU2FirmwareManagerState ocpFirmwareImageManagerState = m_firmwareManagerProxy.GetState();
                    if (MCU2FirmwareManagerProxy.OcpMCU2FirmwareManagerState.STATUS_OPERATIONAL == ocpFirmwareImageManagerState)
                    {
                        m_uploadState = UploadState.Ending;
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(3000);
                    }
                }
            }
            else
            {
                m_bFailed = true;
                m_uploadState = UploadState.Finished;
                OcfHostInterface.LogError("Device did not start properly {0} on {1}:{2}", ComponentType, HostOrIpAddress, Port);
            }
        }


        private void End()
        {
            // Send end command
            if (null != m_firmwareManagerProxy)
            {
                // The result of the end command is not examined, so it cannot turn a successful
                // upload into a failed one.
                m_firmwareManagerProxy.EndMCU2ImageUpdate();
                m_firmwareManagerProxy.Dispose();
                m_firmwareManagerProxy = null;
            }

            // Release proxy
            if (null != m_firmwareManagerProxy)
            {
                m_firmwareManagerProxy.Dispose();
                m_firmwareManagerProxy = null;
            }

            // Disconnect
            if (SessionID.INVALID != m_sessionID)
            {
                OcpCommandHandlerController.Instance.Disconnect(m_sessionID);
                // m_sessionID is reset so that a second run of End sends no further disconnect.
                m_sessionID = SessionID.INVALID;
            }

            // Sending is complete
            m_uploadState = UploadState.Finished;
        }

        private void Finish()
        {
            // Progress reaches 100 only on success; a failure leaves the last reported value in
            // place.
            if (m_bFailed)
            {
                NotifyUploadStatus(FirmwareUploadStatus.Failed);
            }
            else
            {
                NotifyUploadStatus(FirmwareUploadStatus.Successful);

                // Signal finishing
                NotifyUploadProgress(100);
            }
        }

        /// <summary>
        /// Notifies listeners about a change in the upload status
        /// </summary>
        /// <param name="status">Upload Status</param>
        private void NotifyUploadStatus(FirmwareUploadStatus status)
        {
            // Notify listeners
            EventHandler<UploadEventArgs> tmpHandler = UploadStatus;
            // The handler is copied first, so a listener removed between the null check and the
            // call cannot cause a NullReferenceException.
            if (null != tmpHandler)
            {
                tmpHandler(this, new UploadEventArgs(ComponentType, HostOrIpAddress, Port, status));
            }
        }

        /// <summary>
        /// Notifies listeners about a change in the upload progress
        /// </summary>
        /// <param name="progress">Upload progress in %</param>
        private void NotifyUploadProgress(double progress)
        {
            // Notify listeners
            EventHandler<ProgressEventArgs> tmpHandler = UploadProgress;
            if (null != tmpHandler)
            {
                tmpHandler(this, new ProgressEventArgs(ComponentType, HostOrIpAddress, Port, progress));
            }
        }
        #endregion

        #region Private member variables

        /// <summary>
        /// The current state of the Upload process
        /// </summary>
        private UploadState m_uploadState;

        /// <summary>
        /// SessionID of the connected device, if any.
        /// </summary>
        private SessionID m_sessionID;

        /// <summary>
        /// The proxy object through which we send the upload resource to the firmware upload
        /// </summary>
        private MCU2FirmwareManagerProxy m_firmwareManagerProxy;

        /// <summary>
        /// Packet counter. It is 0 before the first packet, so the ids sent begin at 1.
        /// </summary>
        private UInt32 m_packetNumber;
        /// <summary>
        /// Size of the packet in flight, kept so that WaitForStatusReceived can add it to
        /// m_bytesSent once the packet is acknowledged.
        /// </summary>
        private UInt32 m_bytesToSend;
        private int m_bytesSent;
        private bool m_bFailed;

        /// <summary>
        /// DateTime.MinValue means the matching wait has not begun.
        /// </summary>
        private DateTime m_startWaitUpdatingTime = DateTime.MinValue;
        private DateTime m_startWaitReceivedTime = DateTime.MinValue;
        private DateTime m_startAddImageDataCommandTime = DateTime.MinValue;
        private DateTime m_startOperationalTime = DateTime.MinValue;

        /// <summary>
        /// Whether to use IP version 6 or not.
        /// </summary>
        private bool m_useIpV6;

        /// <summary>
        /// The IP address or hostname of the device to connect to
        /// 
        /// Could be multiple devices, within which we have to decide on the one which we actually want
        /// to connect to.
        /// </summary>
        private string m_hostOrIpAddress;

        /// <summary>
        /// The port on the device to connect 
        /// </summary>
        private int m_port;

        /// <summary>
        /// The local IP address to connect with
        ///
        /// Needed in case of multiple network interfaces on the local system.
        /// </summary>
        private IPAddress m_localIPAddress;

        /// <summary>
        /// Whether the connection should be via a secure, or insecure connection
        /// </summary>
        private bool m_secure;

        /// <summary>
        /// The binary file ready for uploading to the device.
        /// </summary>
        private byte[] m_data;

        /// <summary>
        /// CRC of the data being uploaded to the device
        /// </summary>
        private uint m_crc;

        /// <summary>
        /// Enumeration of the different states of the Upload process
        /// </summary>
        private enum UploadState 
        { 
            /// <summary>
            /// Idle must stay the first value, because a new uploader starts in it through the
            /// field's default of 0.
            /// </summary>
            Idle, 
            CheckParameters, 
            Connecting, 
            Starting, 
            WaitingForStateUpdating,
            SendingData,
            WaitForStatusReceived,
            VerifyingData, 
            WaitForStateOperational, 
            Ending, 
            Finished };
            
        private byte OcpComponent_MCU2 = 23;
        #endregion

    }
}
