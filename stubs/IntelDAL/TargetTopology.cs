// Part of the Intel DAL stand-in (stubs/IntelDAL): not Intel DAL, only the calls that ITP2commands makes.
using System;
using System.Collections.Generic;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Services.ExecutionControl;

namespace Intel.DAL.Services.TargetTopology
{
    /// <summary>
    /// Which nodes a search returns.
    /// </summary>
    public enum EEnabledType
    {
        Enabled
    }

    /// <summary>
    /// The target's physical and logical trees.
    /// </summary>
    public interface IServiceTargetTopology
    {
        /// <summary>Gets the root of the debug ports and their TAPs.</summary>
        Node PhysicalRoot { get; }

        /// <summary>Gets the root of the uncores, cores, threads and chipsets.</summary>
        LNodeRoot LogicalRoot { get; }

        /// <summary>Gets the name of the target configuration.</summary>
        string GetTargetConfigurationName();
    }

    /// <summary>
    /// A node of the target's trees.
    /// </summary>
    public class Node
    {
        #region Members
        internal string Name;
        internal Node Parent;
        internal List<Node> Children = new List<Node>();
        #endregion

        #region Constructor
        internal Node(string name, Node parent)
        {
            Name = name;
            if (parent != null)
            {
                Parent = parent;
                parent.Children.Add(this);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the device type.
        /// </summary>
        public string DeviceType { get; internal set; }
        #endregion

        #region Public Methods
        /// <summary>Finds the nearest ancestor of that type.</summary>
        public T FindAncestor<T>() where T : Node
        {
            for (Node node = Parent; node != null; node = node.Parent)
            {
                if (node is T)
                {
                    return (T)node;
                }
            }
            return null;
        }

        /// <summary>Finds the descendants of that type, depth first.</summary>
        public List<T> FindDescendants<T>(EEnabledType enabledType) where T : Node
        {
            return FindDescendantsByType(typeof(T), enabledType).ConvertAll(node => (T)node);
        }

        /// <summary>Finds the descendants of that type, depth first.</summary>
        public List<Node> FindDescendantsByType(Type type, EEnabledType enabledType)
        {
            List<Node> found = new List<Node>();
            foreach (Node child in Children)
            {
                if (type.IsInstanceOfType(child))
                {
                    found.Add(child);
                }
                found.AddRange(child.FindDescendantsByType(type, enabledType));
            }
            return found;
        }

        /// <summary>Gets a service of this node.</summary>
        public T GetService<T>()
        {
            return (T)(object)this;
        }

        /// <summary>Gets the node's name.</summary>
        public override string ToString()
        {
            return Name;
        }
        #endregion
    }

    /// <summary>
    /// The debug port (the XDP probe).
    /// </summary>
    public class PNodeDebugPort : Node
    {
        internal PNodeDebugPort(string name, Node parent)
            : base(name, parent)
        {
        }

        /// <summary>Gets the hardware ID (the serial number).</summary>
        public string HardwareID { get; internal set; }

        /// <summary>Gets the hardware type.</summary>
        public string HardwareType { get; internal set; }

        internal Dictionary<uint, I2CDevice> I2CDevices = new Dictionary<uint, I2CDevice>();
    }

    /// <summary>
    /// An I2C device behind the debug port: 256 bytes and a pointer into them.
    /// </summary>
    internal class I2CDevice
    {
        internal byte[] Memory = new byte[256];
        internal byte Pointer;
    }

    /// <summary>
    /// A JTAG TAP with its boundary-scan pins.
    /// </summary>
    internal class PNodeTap : Node
    {
        internal uint Idcode;
        internal uint Instruction;
        internal BitData Pins;

        internal PNodeTap(string name, Node parent, uint idcode, int boundaryScanLength)
            : base(name, parent)
        {
            Idcode = idcode;
            Pins = new BitData(boundaryScanLength, 0);
        }
    }

    /// <summary>
    /// A logical node, reached through its TAP.
    /// </summary>
    public class LNode : Node
    {
        internal Dictionary<string, ByteSpace> RegisterBuses = new Dictionary<string, ByteSpace>();

        internal LNode(string name, Node parent, Node jtag)
            : base(name, parent)
        {
            Jtag = jtag;
        }

        /// <summary>Gets the node's TAP.</summary>
        public Node Jtag { get; private set; }
    }

    /// <summary>
    /// The root of the logical tree.
    /// </summary>
    public class LNodeRoot : LNode
    {
        internal LNodeRoot()
            : base("LogicalRoot", null, null)
        {
        }

        /// <summary>Finds the threads.</summary>
        public List<LNodeThread> FindRelatedLNodeThreads(EEnabledType enabledType)
        {
            return FindDescendants<LNodeThread>(enabledType);
        }

        /// <summary>Finds the uncores.</summary>
        public List<LNodeUncore> FindRelatedLNodeUncores(EEnabledType enabledType)
        {
            return FindDescendants<LNodeUncore>(enabledType);
        }

        /// <summary>Finds the cores.</summary>
        public List<LNodeCore> FindRelatedLNodeCores(EEnabledType enabledType)
        {
            return FindDescendants<LNodeCore>(enabledType);
        }
    }

    /// <summary>
    /// The uncore of a package.
    /// </summary>
    public class LNodeUncore : LNode
    {
        internal LNodeUncore(string name, Node parent, Node jtag)
            : base(name, parent, jtag)
        {
        }
    }

    /// <summary>
    /// A core.
    /// </summary>
    public class LNodeCore : LNode
    {
        internal LNodeCore(string name, Node parent, Node jtag)
            : base(name, parent, jtag)
        {
        }
    }

    /// <summary>
    /// A chipset.
    /// </summary>
    public class LNodeChipset : LNode
    {
        internal LNodeChipset(string name, Node parent, Node jtag)
            : base(name, parent, jtag)
        {
        }
    }

    /// <summary>
    /// A hardware thread, with its run control and registers.
    /// </summary>
    public class LNodeThread : LNode, IServiceExecutionControl
    {
        internal Dictionary<string, ulong> Registers = new Dictionary<string, ulong>(StringComparer.OrdinalIgnoreCase);

        internal LNodeThread(string name, Node parent, Node jtag)
            : base(name, parent, jtag)
        {
            ExecutionState = EExecutionState.Running;
        }

        /// <summary>Gets the thread's execution state.</summary>
        public EExecutionState ExecutionState { get; internal set; }
    }
}
