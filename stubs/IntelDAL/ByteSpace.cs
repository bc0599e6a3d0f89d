// Part of the Intel DAL stand-in (stubs/IntelDAL): not Intel DAL, only the calls that ITP2commands makes.
using System.Collections.Generic;

namespace Intel.DAL.Common.BinaryUtilities
{
    /// <summary>
    /// A sparse byte-addressed space; an unwritten byte reads 0.
    /// </summary>
    internal class ByteSpace
    {
        private Dictionary<ulong, byte> bytes = new Dictionary<ulong, byte>();

        internal byte[] Read(ulong address, int count)
        {
            byte[] read = new byte[count];
            for (int i = 0; i < count; i++)
            {
                bytes.TryGetValue(address + (ulong)i, out read[i]);
            }
            return read;
        }

        internal void Write(ulong address, byte[] written)
        {
            for (int i = 0; i < written.Length; i++)
            {
                bytes[address + (ulong)i] = written[i];
            }
        }
    }
}
