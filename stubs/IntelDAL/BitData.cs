// Part of the Intel DAL stand-in (stubs/IntelDAL): not Intel DAL, only the calls that ITP2commands makes.
using System;

namespace Intel.DAL.Common.BinaryUtilities
{
    /// <summary>
    /// A value of a given number of bits, held in 32-bit words, low word first.
    /// </summary>
    public class BitData
    {
        #region Members
        private uint[] data;
        private int bitSize;
        #endregion

        #region Constructor
        /// <summary>Constructor from a number.</summary>
        /// <param name="bitSize">Number of bits.</param>
        /// <param name="value">The value; bits above bitSize are dropped.</param>
        public BitData(int bitSize, ulong value)
            : this(bitSize, BitConverter.GetBytes(value))
        {
        }

        /// <summary>Constructor from bytes, low byte first.</summary>
        /// <param name="bitSize">Number of bits.</param>
        /// <param name="bytes">The bytes; extra ones are dropped, missing ones read as 0.</param>
        public BitData(int bitSize, byte[] bytes)
        {
            this.bitSize = bitSize;
            data = new uint[(bitSize + 31) / 32];
            for (int i = 0; i < (bitSize + 7) / 8 && i < bytes.Length; i++)
            {
                data[i / 4] |= (uint)bytes[i] << (8 * (i % 4));
            }
            if (bitSize % 32 != 0)
            {
                data[data.Length - 1] &= (1u << (bitSize % 32)) - 1;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the 32-bit words, low word first.
        /// </summary>
        public uint[] Data
        {
            get { return data; }
        }

        /// <summary>
        /// Gets the number of bits.
        /// </summary>
        public int BitSize
        {
            get { return bitSize; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the low 32 bits.
        /// </summary>
        public uint ToUInt32()
        {
            return ReadUInt32(0, 32);
        }

        /// <summary>
        /// Gets the low 64 bits.
        /// </summary>
        public ulong ToUInt64()
        {
            return ((ulong)ReadUInt32(32, 32) << 32) | ReadUInt32(0, 32);
        }

        /// <summary>
        /// Reads up to 32 bits from a bit offset; bits beyond the value read as 0.
        /// </summary>
        /// <param name="bitOffset">The first bit.</param>
        /// <param name="bits">The number of bits.</param>
        public uint ReadUInt32(int bitOffset, int bits)
        {
            uint value = 0;
            for (int i = 0; i < bits; i++)
            {
                int bit = bitOffset + i;
                if (bit < bitSize && ((data[bit / 32] >> (bit % 32)) & 1) != 0)
                {
                    value |= 1u << i;
                }
            }
            return value;
        }

        /// <summary>
        /// Reads bytes from a byte offset; bytes beyond the value read as 0.
        /// </summary>
        /// <param name="byteOffset">The first byte.</param>
        /// <param name="count">The number of bytes.</param>
        public byte[] ReadByteArray(int byteOffset, int count)
        {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++)
            {
                bytes[i] = (byte)ReadUInt32((byteOffset + i) * 8, 8);
            }
            return bytes;
        }
        #endregion
    }
}
