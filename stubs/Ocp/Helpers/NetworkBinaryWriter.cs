// Replaces the maker's helper library (Ixdalin.Omneo.Helpers) with a small working stand-in of this project.
using System.Buffers.Binary;
using System.IO;

namespace Ixdalin.Omneo.Helpers
{
    /// <summary>
    /// Writes values one after the other into a buffer, in network (big-endian) order
    /// </summary>
    public class NetworkBinaryWriter : BinaryWriter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="buffer">The buffer to write into</param>
        public NetworkBinaryWriter(byte[] buffer) : base(new MemoryStream(buffer))
        {
        }

        /// <summary>
        /// Writes the value in network (big-endian) order
        /// </summary>
        public override void Write(ushort value)
        {
            base.Write(BinaryPrimitives.ReverseEndianness(value));
        }

        /// <summary>
        /// Writes the value in network (big-endian) order
        /// </summary>
        public override void Write(uint value)
        {
            base.Write(BinaryPrimitives.ReverseEndianness(value));
        }
    }
}
