// Replaces the maker's OCP library (Ixdalin.CAP.OCP) with a small working stand-in of this project.
namespace Ixdalin.CAP.OCP
{
    /// <summary>
    /// Identifies a connection made by the OcpCommandHandlerController
    /// </summary>
    public sealed class SessionID
    {
        /// <summary>
        /// The session of no connection
        /// </summary>
        public static readonly SessionID INVALID = new SessionID();

        internal SessionID()
        {
        }
    }
}
