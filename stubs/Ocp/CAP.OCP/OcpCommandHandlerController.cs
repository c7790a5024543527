// Replaces the maker's OCP library (Ixdalin.CAP.OCP) with a small working stand-in of this project.
// A command travels to the device as one frame: its length (Int32), the class ID (field count, fields),
// the method index, whether an answer is wanted, and the parameter bytes. The answer comes back as one
// frame: its length, the status byte and the answer's parameter bytes.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using Ixdalin.CAP.OCP.Data;
using Oca.HostInterface.Interfaces;

namespace Ixdalin.CAP.OCP
{
    /// <summary>
    /// Makes and keeps the connections to devices, and carries the commands of proxies over them
    /// </summary>
    public sealed class OcpCommandHandlerController
    {
        /// <summary>
        /// The controller of the program
        /// </summary>
        public static readonly OcpCommandHandlerController Instance = new OcpCommandHandlerController();

        /// <summary>
        /// Connects to a device
        /// </summary>
        /// <param name="hostOrIpAddress">The hostname or IP address of the device</param>
        /// <param name="port">The port on the device</param>
        /// <param name="secure">Whether to connect over TLS; the device's certificate is taken as it is presented</param>
        /// <param name="useIpV6">Whether to use IP version 6 (true) or version 4 (false)</param>
        /// <param name="localIPAddress">The local IP address to connect with, if any</param>
        /// <returns>The session of the connection, or SessionID.INVALID when no connection is made</returns>
        public SessionID Connect(string hostOrIpAddress, ushort port, bool secure, bool useIpV6, IPAddress localIPAddress)
        {
            SessionID sessionID = SessionID.INVALID;
            TcpClient client = new TcpClient(useIpV6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork);

            try
            {
                if (null != localIPAddress)
                {
                    client.Client.Bind(new IPEndPoint(localIPAddress, 0));
                }

                client.NoDelay = true;
                client.Connect(hostOrIpAddress, port);
                Stream stream = client.GetStream();

                if (secure)
                {
                    SslStream sslStream = new SslStream(stream, false, (sender, certificate, chain, errors) => true);
                    sslStream.AuthenticateAsClient(hostOrIpAddress);
                    stream = sslStream;
                }

                sessionID = new SessionID();
                m_sessions[sessionID] = stream;
            }
            catch (Exception exception) when (exception is SocketException || exception is IOException || exception is AuthenticationException)
            {
                client.Dispose();
                OcfHostInterface.LogError("Could not connect to {0}:{1}: {2}", hostOrIpAddress, port, exception.Message);
            }

            return sessionID;
        }

        /// <summary>
        /// Whether the session is connected
        /// </summary>
        public bool IsSessionIDValid(SessionID sessionID)
        {
            return m_sessions.ContainsKey(sessionID);
        }

        /// <summary>
        /// Closes the connection of the session
        /// </summary>
        public void Disconnect(SessionID sessionID)
        {
            Stream stream;
            if (m_sessions.TryRemove(sessionID, out stream))
            {
                stream.Dispose();
            }
        }

        /// <summary>
        /// Sends a command over the connection of the session and, when an answer is wanted, reads it;
        /// a connection that fails is closed
        /// </summary>
        /// <returns>The status that the device answered, STATUS_SUCCESS when no answer is wanted</returns>
        internal OcpStatus SendCommand(SessionID sessionID, OcpMethodID methodID, byte[] parameters, bool answerWanted, out byte[] answerParameters)
        {
            OcpStatus status = OcpStatus.STATUS_DEVICE_ERROR;
            answerParameters = null;
            Stream stream;

            if (m_sessions.TryGetValue(sessionID, out stream))
            {
                try
                {
                    MemoryStream command = new MemoryStream();
                    BinaryWriter commandWriter = new BinaryWriter(command);
                    commandWriter.Write((byte)methodID.ClassID.Fields.Length);
                    foreach (ushort field in methodID.ClassID.Fields)
                    {
                        commandWriter.Write(field);
                    }
                    commandWriter.Write(methodID.MethodIndex);
                    commandWriter.Write(answerWanted);
                    commandWriter.Write(parameters);

                    BinaryWriter writer = new BinaryWriter(stream);
                    writer.Write((int)command.Length);
                    writer.Write(command.ToArray());
                    status = OcpStatus.STATUS_SUCCESS;

                    if (answerWanted)
                    {
                        BinaryReader reader = new BinaryReader(stream);
                        byte[] answer = reader.ReadBytes(reader.ReadInt32());
                        status = (OcpStatus)answer[0];
                        answerParameters = answer[1..];
                    }
                }
                catch (IOException exception)
                {
                    status = OcpStatus.STATUS_DEVICE_ERROR;
                    Disconnect(sessionID);
                    OcfHostInterface.LogError("Connection lost: {0}", exception.Message);
                }
            }

            return status;
        }

        private OcpCommandHandlerController()
        {
        }

        /// <summary>
        /// The stream of each connected session
        /// </summary>
        private readonly ConcurrentDictionary<SessionID, Stream> m_sessions = new ConcurrentDictionary<SessionID, Stream>();
    }
}
