// Replaces the maker's OCP library (Ixdalin.CAP.OCP) with a small working stand-in of this project.
namespace Ixdalin.CAP.OCP
{
    /// <summary>
    /// The TLS socket library, which the program initializes once before it makes connections
    /// </summary>
    public sealed class TlsSocketLibrary
    {
        /// <summary>
        /// Gets the library that connections use
        /// </summary>
        public static TlsSocketLibrary GetDefaultLibrary()
        {
            return DEFAULT_LIBRARY;
        }

        /// <summary>
        /// Whether the library has been initialized
        /// </summary>
        public bool Initialized
        {
            get
            {
                return m_initialized;
            }
        }

        /// <summary>
        /// Initializes the library
        /// </summary>
        public void Initialize()
        {
            m_initialized = true;
        }

        private static readonly TlsSocketLibrary DEFAULT_LIBRARY = new TlsSocketLibrary();

        private bool m_initialized;
    }
}
