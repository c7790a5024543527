// Replaces the maker's OCP library (Ixdalin.CAP.OCP.Proxies) with a small working stand-in of this project.
using System;
using Ixdalin.CAP.OCP.Data;
using Ixdalin.Omneo.Helpers;

namespace Ixdalin.CAP.OCP.Proxies
{
    /// <summary>
    /// Proxy of the firmware manager of a connected device: sends its commands over the session
    /// </summary>
    public class OcpFirmwareManagerProxy : BaseClass
    {
        /// <summary>
        /// The class ID of the firmware manager
        /// </summary>
        public static readonly OcpClassID ClassID = new OcpClassID(1, 3, 3);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sessionID">The session of the device</param>
        /// <param name="lockObject">Whether to lock the object; the replacement locks nothing</param>
        /// <param name="subscribeEvents">Whether to subscribe to its events; the replacement subscribes to none</param>
        public OcpFirmwareManagerProxy(SessionID sessionID, bool lockObject, bool subscribeEvents)
        {
            m_sessionID = sessionID;
        }

        /// <summary>
        /// Sends a command and waits for the device's answer
        /// </summary>
        /// <param name="methodID">The method to call</param>
        /// <param name="parameters">The parameter bytes of the command</param>
        /// <param name="answerParameters">The parameter bytes of the answer</param>
        /// <returns>The status that the device answered</returns>
        protected OcpStatus SendCommandWithResponse(OcpMethodID methodID, byte[] parameters, out byte[] answerParameters)
        {
            if (!Disposed)
            {
                return OcpCommandHandlerController.Instance.SendCommand(m_sessionID, methodID, parameters, true, out answerParameters);
            }
            else
            {
                throw new ObjectDisposedException(OBJECT_NAME);
            }
        }

        /// <summary>
        /// Sends a command without waiting for an answer
        /// </summary>
        /// <param name="methodID">The method to call</param>
        /// <param name="parameters">The parameter bytes of the command</param>
        /// <returns>Whether the command was sent</returns>
        protected bool SendCommand(OcpMethodID methodID, byte[] parameters)
        {
            if (!Disposed)
            {
                byte[] answerParameters;
                return OcpStatus.STATUS_SUCCESS == OcpCommandHandlerController.Instance.SendCommand(m_sessionID, methodID, parameters, false, out answerParameters);
            }
            else
            {
                throw new ObjectDisposedException(OBJECT_NAME);
            }
        }

        private const string OBJECT_NAME = "OcpFirmwareManagerProxy";

        private readonly SessionID m_sessionID;
    }
}
