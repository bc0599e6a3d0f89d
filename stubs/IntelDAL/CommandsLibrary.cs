// Part of the Intel DAL stand-in (stubs/IntelDAL): not Intel DAL, only the calls that ITP2commands makes.
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Services.CommandsLibrary.Common;
using Intel.DAL.Services.TargetTopology;

namespace Intel.DAL.Services.CommandsLibrary
{
    /// <summary>
    /// The commands library: connection, devices and command sets.
    /// </summary>
    public interface IServiceCommandsLibrary
    {
        /// <summary>Gets the command sets.</summary>
        ICommandSets CommandSets { get; }

        /// <summary>Connects to the target.</summary>
        void Initialize();

        /// <summary>Disconnects from the target.</summary>
        void Terminate();

        /// <summary>Gets one device per TAP and per uncore.</summary>
        Device[] GetDevices();

        /// <summary>Gets the uncores.</summary>
        LNodeUncore[] GetUncores();
    }

    /// <summary>
    /// The command sets of the commands library.
    /// </summary>
    public interface ICommandSets
    {
        /// <summary>Gets the general commands.</summary>
        IGeneralCommands GetGeneralCommands();

        /// <summary>Gets the run control commands.</summary>
        Red.IExecutionCommands GetExecutionCommands();

        /// <summary>Gets the CRB commands.</summary>
        Orange.ICrbCommands GetCrbCommands();

        /// <summary>Gets the authorization commands.</summary>
        Red.IAuthorizationCommands GetAuthorizationCommands();
    }

    /// <summary>
    /// A device of the target: a TAP or an uncore.
    /// </summary>
    public class Device
    {
        private Node node;

        internal Device(Node node)
        {
            this.node = node;
        }

        /// <summary>Gets the device's name.</summary>
        public override string ToString()
        {
            return node.ToString();
        }
    }
}

namespace Intel.DAL.Services.CommandsLibrary.Common
{
    /// <summary>
    /// A memory address.
    /// </summary>
    public class Address
    {
        /// <summary>The kind of address.</summary>
        public enum AddressType
        {
            Virtual
        }

        internal ulong Value;

        /// <summary>Constructor</summary>
        public Address(ulong value, AddressType addressType)
        {
            Value = value;
        }
    }

    /// <summary>
    /// General commands: reset, fuses, memory, IO and CPUID.
    /// </summary>
    public interface IGeneralCommands
    {
        /// <summary>Resets the target.</summary>
        void Reset(string resetType);

        /// <summary>Reads fuses of a block by their physical names.</summary>
        List<BitData> FuseReadPhysical(LNode node, string fusesBlockName, List<string> fuseNameList);

        /// <summary>Reads fuses of a block by their logical names.</summary>
        List<BitData> FuseReadLogical(LNode node, string fusesBlockName, List<string> fuseNameList);

        /// <summary>Reads count units of size bytes of memory.</summary>
        BitData Memblock(LNode node, Address address, uint count, uint size);

        /// <summary>Writes count units of size bytes of memory.</summary>
        void Memblock(LNode node, Address address, uint count, uint size, BitData data);

        /// <summary>Reads an IO byte.</summary>
        byte Port(LNode node, uint address);

        /// <summary>Writes an IO byte.</summary>
        void Port(LNode node, uint address, byte data);

        /// <summary>Reads an IO word.</summary>
        ushort Wport(LNode node, uint address);

        /// <summary>Writes an IO word.</summary>
        void Wport(LNode node, uint address, ushort data);

        /// <summary>Reads an IO dword.</summary>
        uint Dport(LNode node, uint address);

        /// <summary>Writes an IO dword.</summary>
        void Dport(LNode node, uint address, uint data);

        /// <summary>CPUID eax, leaf and subleaf from the thread's eax and ecx.</summary>
        BitData Cpuid_eax(LNodeThread thread);

        /// <summary>CPUID eax of a leaf and subleaf.</summary>
        BitData Cpuid_eax(LNodeThread thread, uint leaf, uint subleaf);

        /// <summary>CPUID ebx, leaf and subleaf from the thread's eax and ecx.</summary>
        BitData Cpuid_ebx(LNodeThread thread);

        /// <summary>CPUID ebx of a leaf and subleaf.</summary>
        BitData Cpuid_ebx(LNodeThread thread, uint leaf, uint subleaf);

        /// <summary>CPUID ecx, leaf and subleaf from the thread's eax and ecx.</summary>
        BitData Cpuid_ecx(LNodeThread thread);

        /// <summary>CPUID ecx of a leaf and subleaf.</summary>
        BitData Cpuid_ecx(LNodeThread thread, uint leaf, uint subleaf);

        /// <summary>CPUID edx, leaf and subleaf from the thread's eax and ecx.</summary>
        BitData Cpuid_edx(LNodeThread thread);

        /// <summary>CPUID edx of a leaf and subleaf.</summary>
        BitData Cpuid_edx(LNodeThread thread, uint leaf, uint subleaf);
    }
}

namespace Intel.DAL.Services.CommandsLibrary.Red
{
    /// <summary>
    /// Run control commands.
    /// </summary>
    public interface IExecutionCommands
    {
        /// <summary>Halts a thread.</summary>
        void Halt(LNodeThread thread);

        /// <summary>Halts every thread.</summary>
        void HaltAll();

        /// <summary>Lets a thread run.</summary>
        void Go(LNodeThread thread);

        /// <summary>Lets every thread run.</summary>
        void GoAll();
    }

    /// <summary>
    /// The "red" unlock authorization.
    /// </summary>
    public interface IAuthorizationCommands
    {
        /// <summary>Tells whether the level is authorized.</summary>
        bool IsAuthorized(string level);

        /// <summary>Asks for the level.</summary>
        void Authorize(string level);

        /// <summary>Asks for the level through an uncore.</summary>
        void Authorize(LNodeUncore uncore, string level);

        /// <summary>Gives up the authorization through an uncore.</summary>
        void Deauthorize(LNodeUncore uncore);
    }
}

namespace Intel.DAL.Services.CommandsLibrary.Orange
{
    /// <summary>
    /// CRB commands.
    /// </summary>
    public interface ICrbCommands
    {
    }
}
