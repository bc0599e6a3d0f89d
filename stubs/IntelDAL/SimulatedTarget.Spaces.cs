// Part of the Intel DAL stand-in (stubs/IntelDAL): not Intel DAL, only the calls that ITP2commands makes.
using System;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.DataTree;
using Intel.DAL.Services.CommandsLibrary.Common;
using Intel.DAL.Services.TargetTopology;

namespace Intel.DAL.MasterFrame
{
    /// <summary>
    /// Memory, IO with PCI configuration, registers and CPUID of the simulated target.
    /// </summary>
    internal partial class SimulatedTarget
    {
        #region Constants
        private const uint CONFIG_ADDRESS = 0xCF8;
        private const uint CONFIG_DATA = 0xCFC;
        #endregion

        #region Members
        private ByteSpace memory = new ByteSpace();
        private ByteSpace io = new ByteSpace();
        private Dictionary<uint, ByteSpace> pciFunctions = new Dictionary<uint, ByteSpace>();
        private uint configAddress;
        #endregion

        #region Memory
        /// <summary>
        /// Reads count x size bytes of memory, little-endian; a virtual address is the physical one.
        /// </summary>
        public BitData Memblock(LNode node, Address address, uint count, uint size)
        {
            return new BitData((int)(count * size * 8), memory.Read(address.Value, (int)(count * size)));
        }

        public void Memblock(LNode node, Address address, uint count, uint size, BitData data)
        {
            memory.Write(address.Value, data.ReadByteArray(0, (int)(count * size)));
        }
        #endregion

        #region IO
        /// <summary>
        /// Reads IO ports, little-endian. While CONFIG_ADDRESS has bit 31 set, 0xCFC-0xCFF reach the PCI configuration
        /// space of its bus/device/function at its register + (port - 0xCFC).
        /// </summary>
        internal byte[] ReadIO(uint port, int count)
        {
            byte[] read = new byte[count];
            for (int i = 0; i < count; i++)
            {
                ulong address;
                read[i] = IOSpaceOf((uint)(port + i), out address).Read(address, 1)[0];
            }
            return read;
        }

        /// <summary>
        /// Writes IO ports, little-endian; a 32-bit write to 0xCF8 latches CONFIG_ADDRESS.
        /// </summary>
        internal void WriteIO(uint port, byte[] written)
        {
            for (int i = 0; i < written.Length; i++)
            {
                ulong address;
                IOSpaceOf((uint)(port + i), out address).Write(address, new byte[] { written[i] });
            }
            if (port == CONFIG_ADDRESS && written.Length == 4)
            {
                configAddress = BitConverter.ToUInt32(written, 0);
            }
        }

        /// <summary>
        /// Gets the space and the address in it that an IO port reaches.
        /// </summary>
        private ByteSpace IOSpaceOf(uint port, out ulong address)
        {
            port &= 0xFFFF;
            if ((configAddress & 0x80000000) != 0 && port >= CONFIG_DATA && port < CONFIG_DATA + 4)
            {
                uint busDeviceFunction = (configAddress >> 8) & 0xFFFF;
                if (pciFunctions.ContainsKey(busDeviceFunction) == false)
                {
                    pciFunctions[busDeviceFunction] = new ByteSpace();
                }
                address = (configAddress & 0xFC) + port - CONFIG_DATA;
                return pciFunctions[busDeviceFunction];
            }
            address = port;
            return io;
        }

        public byte Port(LNode node, uint address)
        {
            return ReadIO(address, 1)[0];
        }

        public void Port(LNode node, uint address, byte data)
        {
            WriteIO(address, new byte[] { data });
        }

        public ushort Wport(LNode node, uint address)
        {
            return BitConverter.ToUInt16(ReadIO(address, 2), 0);
        }

        public void Wport(LNode node, uint address, ushort data)
        {
            WriteIO(address, BitConverter.GetBytes(data));
        }

        public uint Dport(LNode node, uint address)
        {
            return BitConverter.ToUInt32(ReadIO(address, 4), 0);
        }

        public void Dport(LNode node, uint address, uint data)
        {
            WriteIO(address, BitConverter.GetBytes(data));
        }
        #endregion

        #region Registers
        /// <summary>
        /// Reads a thread's 64-bit register by name; an unwritten one reads 0.
        /// </summary>
        internal DataNode ReadRegister(Node node, string name)
        {
            ulong value;
            ((LNodeThread)node).Registers.TryGetValue(name, out value);
            return new DataNode(name, new BitData(64, value));
        }

        internal DataNode WriteRegister(Node node, string name, BitData value)
        {
            ((LNodeThread)node).Registers[name] = value.ToUInt64();
            return null;
        }
        #endregion

        #region CPUID
        /// <summary>
        /// Answers a CPUID register (0 eax, 1 ebx, 2 ecx, 3 edx) from the setting "cpuid.leaf.subleaf"; 0 without it.
        /// </summary>
        private BitData Cpuid(uint leaf, uint subleaf, int register)
        {
            foreach (KeyValuePair<string, string> setting in configuration)
            {
                string[] key = setting.Key.Split('.');
                if (key.Length == 3 && key[0] == "cpuid" && Number(key[1]) == leaf && Number(key[2]) == subleaf)
                {
                    return new BitData(32, Number(setting.Value.Split(' ', StringSplitOptions.RemoveEmptyEntries)[register]));
                }
            }
            return new BitData(32, 0);
        }

        /// <summary>
        /// Answers a CPUID register with the leaf and subleaf in the thread's eax and ecx, as the instruction does.
        /// </summary>
        private BitData Cpuid(LNodeThread thread, int register)
        {
            ulong eax;
            ulong ecx;
            thread.Registers.TryGetValue("eax", out eax);
            thread.Registers.TryGetValue("ecx", out ecx);
            return Cpuid((uint)eax, (uint)ecx, register);
        }

        public BitData Cpuid_eax(LNodeThread thread)
        {
            return Cpuid(thread, 0);
        }

        public BitData Cpuid_eax(LNodeThread thread, uint leaf, uint subleaf)
        {
            return Cpuid(leaf, subleaf, 0);
        }

        public BitData Cpuid_ebx(LNodeThread thread)
        {
            return Cpuid(thread, 1);
        }

        public BitData Cpuid_ebx(LNodeThread thread, uint leaf, uint subleaf)
        {
            return Cpuid(leaf, subleaf, 1);
        }

        public BitData Cpuid_ecx(LNodeThread thread)
        {
            return Cpuid(thread, 2);
        }

        public BitData Cpuid_ecx(LNodeThread thread, uint leaf, uint subleaf)
        {
            return Cpuid(leaf, subleaf, 2);
        }

        public BitData Cpuid_edx(LNodeThread thread)
        {
            return Cpuid(thread, 3);
        }

        public BitData Cpuid_edx(LNodeThread thread, uint leaf, uint subleaf)
        {
            return Cpuid(leaf, subleaf, 3);
        }
        #endregion
    }
}
