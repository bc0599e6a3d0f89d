// Part of the Intel DAL stand-in (stubs/IntelDAL): not Intel DAL, only the calls that ITP2commands makes.
using Intel.DAL.Builders;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.DataTree;
using Intel.DAL.Services.Job;
using Intel.DAL.Services.TargetTopology;

namespace Intel.DAL.MasterFrame
{
    /// <summary>
    /// JTAG, the register bus and I2C of the simulated target.
    /// </summary>
    internal partial class SimulatedTarget
    {
        #region Constants
        private const uint EXTEST = 0x00;
        #endregion

        #region JTAG
        /// <summary>
        /// Gets the TAP of a node: the TAP itself, or the TAP that a logical node is reached through.
        /// </summary>
        private static PNodeTap TapOf(Node node)
        {
            return node as PNodeTap ?? (PNodeTap)((LNode)node).Jtag;
        }

        /// <summary>
        /// Reads a TAP command register: the TAP's IDCODE.
        /// </summary>
        internal DataNode ReadTapRegister(Node node, string name)
        {
            return new DataNode(name, new BitData(32, TapOf(node).Idcode));
        }

        /// <summary>
        /// An IR shift loads the instruction. A DR shift captures the boundary-scan pins, as many bits as it shifts,
        /// and while the instruction is EXTEST drives the pins with the shifted bits.
        /// </summary>
        internal DataNode Shift(Node node, EJtagState state, uint bits, BitData data, bool capture)
        {
            PNodeTap tap = TapOf(node);
            if (state == EJtagState.IRShift)
            {
                tap.Instruction = data.ToUInt32();
                return null;
            }
            BitData captured = new BitData((int)bits, tap.Pins.ReadByteArray(0, ((int)bits + 7) / 8));
            if (tap.Instruction == EXTEST)
            {
                tap.Pins = new BitData(tap.Pins.BitSize, data.ReadByteArray(0, (tap.Pins.BitSize + 7) / 8));
            }
            return capture ? new DataNode(state.ToString(), captured) : null;
        }
        #endregion

        #region Register Bus
        /// <summary>
        /// Gets the node's space of the register's family (CRB, UCRB or PCUDATA), the register's address in it
        /// (its "addr" parameter) and its width in bytes.
        /// </summary>
        private static ByteSpace RegisterBusOf(Node node, RegAddress regAddress, out ulong address, out int bytes)
        {
            string family = regAddress.Name.TrimEnd('3', '2', '6', '4');
            LNode lnode = (LNode)node;
            if (lnode.RegisterBuses.ContainsKey(family) == false)
            {
                lnode.RegisterBuses[family] = new ByteSpace();
            }
            address = regAddress.Parameters.Find(parameter => parameter.Name == "addr").Value;
            bytes = regAddress.Name.EndsWith("64") ? 8 : 4;
            return lnode.RegisterBuses[family];
        }

        /// <summary>
        /// Reads a register, little-endian; its value is in the result's child "data".
        /// </summary>
        internal DataNode ReadRegisterBus(Node node, RegAddress regAddress)
        {
            ulong address;
            int bytes;
            ByteSpace space = RegisterBusOf(node, regAddress, out address, out bytes);
            return new DataNode(regAddress.Name, null).Add(new DataNode("data", new BitData(bytes * 8, space.Read(address, bytes))));
        }

        internal DataNode WriteRegisterBus(Node node, RegAddress regAddress, BitData value)
        {
            ulong address;
            int bytes;
            RegisterBusOf(node, regAddress, out address, out bytes).Write(address, value.ReadByteArray(0, bytes));
            return null;
        }
        #endregion

        #region I2C
        /// <summary>
        /// Gets the debug port's I2C device at the 7-bit address; an address with no device does not acknowledge.
        /// </summary>
        private static I2CDevice I2CDeviceOf(Node node, BitData address)
        {
            I2CDevice device;
            if (((PNodeDebugPort)node).I2CDevices.TryGetValue(address.ToUInt32(), out device) == false)
            {
                throw new RDPIErrorSignalReceivedException("NACK: no I2C device at 0x" + address.ToUInt32().ToString("X2"));
            }
            return device;
        }

        /// <summary>
        /// Writes to an I2C device: the first byte sets its pointer, the rest are stored from there on.
        /// </summary>
        internal DataNode WriteI2C(Node node, BitData address, BitData data)
        {
            I2CDevice device = I2CDeviceOf(node, address);
            byte[] bytes = data.ReadByteArray(0, data.BitSize / 8);
            if (bytes.Length > 0)
            {
                device.Pointer = bytes[0];
            }
            for (int i = 1; i < bytes.Length; i++)
            {
                device.Memory[device.Pointer++] = bytes[i];
            }
            return null;
        }

        /// <summary>
        /// Reads from an I2C device, from its pointer on: a result "Read" with a child "Payload" per byte.
        /// </summary>
        internal DataNode ReadI2C(Node node, BitData address, uint count)
        {
            I2CDevice device = I2CDeviceOf(node, address);
            DataNode read = new DataNode("Read", null);
            for (uint i = 0; i < count; i++)
            {
                read.Add(new DataNode("Payload", new BitData(8, device.Memory[device.Pointer++])));
            }
            return read;
        }
        #endregion
    }
}
