// Replaces the maker's helper library (Ixdalin.Omneo.Helpers) with a small working stand-in of this project.
using System;

namespace Ixdalin.Omneo.Helpers
{
    /// <summary>
    /// A disposable object that knows whether it has been disposed
    /// </summary>
    public abstract class BaseClass : IDisposable
    {
        /// <summary>
        /// Releases the object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Whether the object has been disposed
        /// </summary>
        protected bool Disposed
        {
            get
            {
                return m_disposed;
            }
        }

        /// <summary>
        /// Releases the object; derived classes free their resources and call this last
        /// </summary>
        /// <param name="disposing">Whether managed resources are to be freed too</param>
        protected virtual void Dispose(bool disposing)
        {
            m_disposed = true;
        }

        private bool m_disposed;
    }
}
