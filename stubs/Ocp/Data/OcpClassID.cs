// Replaces the maker's OCP library (Ixdalin.CAP.OCP.Data) with a small working stand-in of this project.
namespace Ixdalin.CAP.OCP.Data
{
    /// <summary>
    /// The class of an OCA object, as the list of its fields
    /// </summary>
    public sealed class OcpClassID
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fields">The fields of the class ID</param>
        public OcpClassID(params ushort[] fields)
        {
            m_fields = fields;
        }

        /// <summary>
        /// The fields of the class ID
        /// </summary>
        public ushort[] Fields
        {
            get
            {
                return m_fields;
            }
        }

        private readonly ushort[] m_fields;
    }
}
