// Stand-in of an OMNEO device for this project: the MCU2 firmware manager that the uploader talks to.
// Reads the frames that the replacement of the OCP library writes (see OcpCommandHandlerController).
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Hashing;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Ixdalin.CAP.OCP.Data;

namespace DeviceStandIn
{
    /// <summary>
    /// The MCU2 firmware manager of a device: takes an image packet by packet, verifies its CRC-32 and
    /// keeps a verified image in a file
    /// </summary>
    public sealed class MCU2Device
    {
        #region Private Constants
        private const byte BEGIN_MCU2_IMAGE_UPDATE = 60;
        private const byte ADD_MCU2_IMAGE_DATA = 61;
        private const byte VERIFY_MCU2_IMAGE = 62;
        private const byte END_MCU2_IMAGE_UPDATE = 63;
        private const byte GET_STATE = 64;

        private const byte STATE_UPDATING = 0x40;
        private const byte STATE_RECEIVED = 0x44;
        private const byte STATE_OPERATIONAL = 0x45;
        #endregion

        #region Public methods
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="imagePath">The file that keeps a verified image</param>
        /// <param name="secure">Whether to serve TLS, with a self-signed certificate made now</param>
        public MCU2Device(string imagePath, bool secure)
        {
            m_imagePath = imagePath;

            if (secure)
            {
                CertificateRequest request = new CertificateRequest("CN=MCU2 device stand-in", ECDsa.Create(), HashAlgorithmName.SHA256);
                m_certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            }
        }

        /// <summary>
        /// Serves the connections that the listener accepts, one after another
        /// </summary>
        public void Serve(TcpListener listener)
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    try
                    {
                        client.NoDelay = true;
                        Stream stream = client.GetStream();
                        if (null != m_certificate)
                        {
                            SslStream sslStream = new SslStream(stream);
                            sslStream.AuthenticateAsServer(m_certificate);
                            stream = sslStream;
                        }
                        Serve(stream);
                    }
                    catch (Exception exception) when (exception is IOException || exception is AuthenticationException)
                    {
                        // The connection has ended
                    }
                }
            }
        }
        #endregion

        #region Private methods
        private void Serve(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            BinaryWriter writer = new BinaryWriter(stream);

            while (true)
            {
                byte[] command = reader.ReadBytes(reader.ReadInt32());
                int methodIndexOffset = 1 + 2 * command[0];
                byte[] answer = Execute(command[methodIndexOffset], command[(methodIndexOffset + 2)..]);

                if (0 != command[methodIndexOffset + 1])
                {
                    writer.Write(answer.Length);
                    writer.Write(answer);
                }
            }
        }

        private byte[] Execute(byte methodIndex, byte[] parameters)
        {
            OcpStatus status = OcpStatus.STATUS_SUCCESS;

            switch (methodIndex)
            {
                case BEGIN_MCU2_IMAGE_UPDATE:
                    m_image = new MemoryStream();
                    m_lastPacketID = 0;
                    m_state = STATE_UPDATING;
                    break;

                case ADD_MCU2_IMAGE_DATA:
                    uint packetID = BinaryPrimitives.ReadUInt32BigEndian(parameters.AsSpan(1));
                    ushort length = BinaryPrimitives.ReadUInt16BigEndian(parameters.AsSpan(5));
                    if (null != m_image && m_lastPacketID + 1 == packetID)
                    {
                        m_image.Write(parameters, 7, length);
                        m_lastPacketID = packetID;
                        m_state = STATE_RECEIVED;
                    }
                    else
                    {
                        status = OcpStatus.STATUS_PARAMETER_ERROR;
                    }
                    break;

                case VERIFY_MCU2_IMAGE:
                    status = Verify(BinaryPrimitives.ReadUInt32BigEndian(parameters.AsSpan(1)));
                    m_state = STATE_OPERATIONAL;
                    break;

                case END_MCU2_IMAGE_UPDATE:
                    break;

                case GET_STATE:
                    return new byte[] { (byte)status, 1, m_state };

                default:
                    status = OcpStatus.STATUS_BAD_METHOD;
                    break;
            }

            return new byte[] { (byte)status, 0 };
        }

        /// <summary>
        /// Keeps the image received when its CRC-32 is the one given, and drops it either way
        /// </summary>
        private OcpStatus Verify(uint crc)
        {
            OcpStatus status = OcpStatus.STATUS_PROCESSING_FAILED;

            if (null != m_image)
            {
                byte[] image = m_image.ToArray();
                uint imageCrc = Crc32.HashToUInt32(image);
                m_image = null;

                if (crc == imageCrc)
                {
                    File.WriteAllBytes(m_imagePath, image);
                    status = OcpStatus.STATUS_SUCCESS;
                    Console.WriteLine("Verified image of {0} bytes, CRC 0x{1:X8}, written to {2}", image.Length, imageCrc, m_imagePath);
                }
                else
                {
                    Console.WriteLine("Dropped image of {0} bytes: its CRC is 0x{1:X8}, not 0x{2:X8}", image.Length, imageCrc, crc);
                }
            }

            return status;
        }
        #endregion

        #region Private member variables
        private readonly string m_imagePath;
        private readonly X509Certificate2 m_certificate;
        private MemoryStream m_image;
        private uint m_lastPacketID;
        private byte m_state = STATE_OPERATIONAL;
        #endregion
    }
}
