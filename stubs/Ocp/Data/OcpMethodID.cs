// Replaces the maker's OCP library (Ixdalin.CAP.OCP.Data) with a small working stand-in of this project.
namespace Ixdalin.CAP.OCP.Data
{
    /// <summary>
    /// A method of an OCA class
    /// </summary>
    public sealed class OcpMethodID
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="classID">The class of the method</param>
        /// <param name="methodIndex">The index of the method in its class</param>
        public OcpMethodID(OcpClassID classID, byte methodIndex)
        {
            m_classID = classID;
            m_methodIndex = methodIndex;
        }

        /// <summary>
        /// The class of the method
        /// </summary>
        public OcpClassID ClassID
        {
            get
            {
                return m_classID;
            }
        }

        /// <summary>
        /// The index of the method in its class
        /// </summary>
        public byte MethodIndex
        {
            get
            {
                return m_methodIndex;
            }
        }

        private readonly OcpClassID m_classID;
        private readonly byte m_methodIndex;
    }
}
