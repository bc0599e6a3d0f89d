// Part of the Intel DAL stand-in (stubs/IntelDAL): not Intel DAL, only the calls that ITP2commands makes.
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.DataTree;
using Intel.DAL.Services.Job;

namespace Intel.DAL.Builders
{
    /// <summary>
    /// The JTAG shift states.
    /// </summary>
    public enum EJtagState
    {
        IRShift,
        DRShift
    }

    /// <summary>
    /// The width of an IO access, in bits.
    /// </summary>
    public enum EAccessWidth
    {
        _8_bits = 8,
        _16_bits = 16,
        _32_bits = 32
    }

    /// <summary>
    /// A named parameter of a register-bus address.
    /// </summary>
    public class RegParameter
    {
        internal string Name;
        internal ulong Value;

        /// <summary>Constructor from a number.</summary>
        public RegParameter(string name, ulong value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>Constructor from a BitData.</summary>
        public RegParameter(string name, BitData value)
            : this(name, value.ToUInt64())
        {
        }
    }

    /// <summary>
    /// A register-bus address: the register family and width by name, and its parameters.
    /// </summary>
    public class RegAddress
    {
        internal string Name;
        internal List<RegParameter> Parameters = new List<RegParameter>();

        /// <summary>Constructor</summary>
        public RegAddress(string name)
        {
            Name = name;
        }

        /// <summary>Adds a parameter.</summary>
        public void AddParameter(RegParameter parameter)
        {
            Parameters.Add(parameter);
        }
    }

    /// <summary>
    /// A break that redirects the thread, such as "SSTEP" for a single step.
    /// </summary>
    public class RedirectionBreak
    {
        internal string Name;

        /// <summary>Constructor</summary>
        public RedirectionBreak(string name)
        {
            Name = name;
        }
    }

    /// <summary>Records I2C transactions on the debug port.</summary>
    public interface IBuilderI2C
    {
        /// <summary>Writes bytes to the device at the 7-bit address.</summary>
        void Write(BitData address, BitData data);

        /// <summary>Reads bytes from the device at the 7-bit address.</summary>
        void Read(BitData address, uint count);

        /// <summary>Ends the transaction.</summary>
        void StopTransaction();
    }

    /// <summary>Records register reads and writes on a thread.</summary>
    public interface IBuilderState
    {
        /// <summary>Reads a register by name.</summary>
        void Read(string name);

        /// <summary>Writes a register by name.</summary>
        void Write(string name, BitData value);
    }

    /// <summary>Records TAP command register reads.</summary>
    public interface IBuilderTapCmdReg
    {
        /// <summary>Reads a TAP register by name.</summary>
        void RegRead(string name);
    }

    /// <summary>Records register-bus reads and writes.</summary>
    public interface IBuilderRegBus
    {
        /// <summary>Reads a register.</summary>
        void Read(RegAddress address);

        /// <summary>Writes a register.</summary>
        void Write(RegAddress address, BitData value);
    }

    /// <summary>Records break requests on a thread.</summary>
    public interface IBuilderBreakManager
    {
        /// <summary>Requests a break.</summary>
        void RequestBreak(RedirectionBreak redirectionBreak);
    }

    /// <summary>Records JTAG shifts on a TAP.</summary>
    public interface IBuilderJtag
    {
        /// <summary>Shifts bits into the instruction or data register.</summary>
        void Shift(EJtagState state, uint bits, BitData data, bool capture);
    }

    /// <summary>Records IO accesses.</summary>
    public interface IBuilderMemAddr
    {
        /// <summary>Reads an IO port.</summary>
        void IORead(uint port, EAccessWidth width);

        /// <summary>Writes an IO port.</summary>
        void IOWrite(uint port, EAccessWidth width, BitData data);
    }

    /// <summary>
    /// Records the operations of every builder type on a job's block.
    /// </summary>
    internal class JobBuilder : IBuilderI2C, IBuilderState, IBuilderTapCmdReg, IBuilderRegBus, IBuilderBreakManager, IBuilderJtag, IBuilderMemAddr
    {
        private Intel.DAL.MasterFrame.SimulatedTarget target;
        private JobBlock block;

        internal JobBuilder(Intel.DAL.MasterFrame.SimulatedTarget target, JobBlock block)
        {
            this.target = target;
            this.block = block;
        }

        public void Write(BitData address, BitData data)
        {
            block.Operations.Add(node => target.WriteI2C(node, address, data));
        }

        public void Read(BitData address, uint count)
        {
            block.Operations.Add(node => target.ReadI2C(node, address, count));
        }

        public void StopTransaction()
        {
            block.Operations.Add(node => null);
        }

        public void Read(string name)
        {
            block.Operations.Add(node => target.ReadRegister(node, name));
        }

        public void Write(string name, BitData value)
        {
            block.Operations.Add(node => target.WriteRegister(node, name, value));
        }

        public void RegRead(string name)
        {
            block.Operations.Add(node => target.ReadTapRegister(node, name));
        }

        public void Read(RegAddress address)
        {
            block.Operations.Add(node => target.ReadRegisterBus(node, address));
        }

        public void Write(RegAddress address, BitData value)
        {
            block.Operations.Add(node => target.WriteRegisterBus(node, address, value));
        }

        public void RequestBreak(RedirectionBreak redirectionBreak)
        {
            block.Operations.Add(node => target.Break(node, redirectionBreak));
        }

        public void Shift(EJtagState state, uint bits, BitData data, bool capture)
        {
            block.Operations.Add(node => target.Shift(node, state, bits, data, capture));
        }

        public void IORead(uint port, EAccessWidth width)
        {
            block.Operations.Add(node => new DataNode("io", new BitData((int)width, target.ReadIO(port, (int)width / 8))));
        }

        public void IOWrite(uint port, EAccessWidth width, BitData data)
        {
            block.Operations.Add(node =>
            {
                target.WriteIO(port, data.ReadByteArray(0, (int)width / 8));
                return null;
            });
        }
    }
}
