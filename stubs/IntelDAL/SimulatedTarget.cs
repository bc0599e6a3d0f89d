// Part of the Intel DAL stand-in (stubs/IntelDAL): not Intel DAL, only the calls that ITP2commands makes.
using System;
using System.Collections.Generic;
using System.IO;
using Intel.DAL.Builders;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Common.DataTree;
using Intel.DAL.Services.CommandsLibrary;
using Intel.DAL.Services.CommandsLibrary.Common;
using Intel.DAL.Services.CommandsLibrary.Orange;
using Intel.DAL.Services.CommandsLibrary.Red;
using Intel.DAL.Services.ExecutionControl;
using Intel.DAL.Services.Job;
using Intel.DAL.Services.TargetTopology;

namespace Intel.DAL.MasterFrame
{
    /// <summary>
    /// The simulated target that a MasterFrame builds, and the DAL services on it.
    /// </summary>
    internal partial class SimulatedTarget : IServiceCommandsLibrary, ICommandSets, IGeneralCommands, IExecutionCommands,
        IAuthorizationCommands, ICrbCommands, IServiceTargetTopology, IJobService
    {
        #region Members
        private Dictionary<string, string> configuration = new Dictionary<string, string>();
        private Node physicalRoot = new Node("PhysicalRoot", null);
        private LNodeRoot logicalRoot = new LNodeRoot();
        #endregion

        #region Constructor
        /// <summary>
        /// Reads the target configuration, "key = value" lines with "#" comments, and builds the topology.
        /// </summary>
        internal SimulatedTarget(string configurationPath)
        {
            foreach (string line in File.ReadAllLines(configurationPath))
            {
                string text = line.Split('#')[0];
                int equals = text.IndexOf('=');
                if (equals > 0)
                {
                    configuration[text.Substring(0, equals).Trim()] = text.Substring(equals + 1).Trim();
                }
            }

            Node tapParent = physicalRoot;
            if (configuration.ContainsKey("hardware_id"))
            {
                PNodeDebugPort debugPort = new PNodeDebugPort("DebugPort0", physicalRoot);
                debugPort.HardwareID = Setting("hardware_id");
                debugPort.HardwareType = Setting("hardware_type");
                debugPort.DeviceType = Setting("device_type");
                foreach (string address in Setting("i2c_devices").Split(' ', StringSplitOptions.RemoveEmptyEntries))
                {
                    debugPort.I2CDevices[(uint)Number(address)] = new I2CDevice();
                }
                tapParent = debugPort;
            }
            int boundaryScanLength = (int)Number(Setting("boundary_scan_length"));
            for (ulong package = 0; package < Number(Setting("packages")); package++)
            {
                PNodeTap tap = new PNodeTap("CPU" + package + "_TAP", tapParent, (uint)Number(Setting("cpu_idcode")), boundaryScanLength);
                new LNodeUncore("UNCORE" + package, logicalRoot, tap);
                for (ulong core = 0; core < Number(Setting("cores_per_package")); core++)
                {
                    LNodeCore lnodeCore = new LNodeCore("CORE" + package + "_" + core, logicalRoot, tap);
                    for (ulong thread = 0; thread < Number(Setting("threads_per_core")); thread++)
                    {
                        new LNodeThread("THREAD" + package + "_" + core + "_" + thread, lnodeCore, tap);
                    }
                }
            }
            for (ulong chipset = 0; chipset < Number(Setting("chipsets")); chipset++)
            {
                PNodeTap tap = new PNodeTap("PCH" + chipset + "_TAP", tapParent, (uint)Number(Setting("chipset_idcode")), boundaryScanLength);
                new LNodeChipset("PCH" + chipset, logicalRoot, tap);
            }
        }
        #endregion

        #region Configuration
        /// <summary>
        /// Gets a setting of the target configuration; "" when it is not there.
        /// </summary>
        private string Setting(string key)
        {
            string value;
            return configuration.TryGetValue(key, out value) ? value : "";
        }

        /// <summary>
        /// Parses a decimal or 0x-prefixed hexadecimal number; "" is 0.
        /// </summary>
        private static ulong Number(string text)
        {
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return Convert.ToUInt64(text.Substring(2), 16);
            }
            return text.Length == 0 ? 0 : ulong.Parse(text);
        }
        #endregion

        #region Commands Library
        public ICommandSets CommandSets
        {
            get { return this; }
        }

        /// <summary>The target is built with the MasterFrame: nothing is left to connect.</summary>
        public void Initialize()
        {
        }

        public void Terminate()
        {
        }

        public Device[] GetDevices()
        {
            List<Device> devices = physicalRoot.FindDescendants<PNodeTap>(EEnabledType.Enabled).ConvertAll(tap => new Device(tap));
            devices.AddRange(logicalRoot.FindRelatedLNodeUncores(EEnabledType.Enabled).ConvertAll(uncore => new Device(uncore)));
            return devices.ToArray();
        }

        public LNodeUncore[] GetUncores()
        {
            return logicalRoot.FindRelatedLNodeUncores(EEnabledType.Enabled).ToArray();
        }

        public IGeneralCommands GetGeneralCommands()
        {
            return this;
        }

        public IExecutionCommands GetExecutionCommands()
        {
            return this;
        }

        public ICrbCommands GetCrbCommands()
        {
            return this;
        }

        public IAuthorizationCommands GetAuthorizationCommands()
        {
            return this;
        }
        #endregion

        #region Target Topology
        public Node PhysicalRoot
        {
            get { return physicalRoot; }
        }

        public LNodeRoot LogicalRoot
        {
            get { return logicalRoot; }
        }

        public string GetTargetConfigurationName()
        {
            return Setting("name");
        }
        #endregion

        #region Jobs
        public IJob CreateJob(string name)
        {
            return new SimulatedJob();
        }

        public T GetBuilder<T>(JobBlock block)
        {
            return (T)GetBuilder(typeof(T), block);
        }

        public object GetBuilder(Type type, JobBlock block)
        {
            return new JobBuilder(this, block);
        }
        #endregion

        #region Run Control
        private List<LNodeThread> Threads
        {
            get { return logicalRoot.FindRelatedLNodeThreads(EEnabledType.Enabled); }
        }

        public void Halt(LNodeThread thread)
        {
            thread.ExecutionState = EExecutionState.Halted;
        }

        public void HaltAll()
        {
            Threads.ForEach(thread => thread.ExecutionState = EExecutionState.Halted);
        }

        public void Go(LNodeThread thread)
        {
            thread.ExecutionState = EExecutionState.Running;
        }

        public void GoAll()
        {
            Threads.ForEach(thread => thread.ExecutionState = EExecutionState.Running);
        }

        /// <summary>
        /// Resets the target: every thread runs with cleared registers and MSRs; memory and the other spaces keep their contents.
        /// </summary>
        public void Reset(string resetType)
        {
            foreach (LNodeThread thread in Threads)
            {
                thread.ExecutionState = EExecutionState.Running;
                thread.Registers.Clear();
            }
        }

        /// <summary>
        /// A break operation such as "SSTEP": the thread must be halted, and stays halted.
        /// </summary>
        internal DataNode Break(Node node, RedirectionBreak redirectionBreak)
        {
            if (((LNodeThread)node).ExecutionState != EExecutionState.Halted)
            {
                throw new InvalidOperationException(redirectionBreak.Name + " needs a halted thread: " + node);
            }
            return null;
        }
        #endregion

        #region Authorization
        /// <summary>
        /// The stand-in has no unlock: nothing is ever authorized.
        /// </summary>
        public bool IsAuthorized(string level)
        {
            return false;
        }

        public void Authorize(string level)
        {
            throw new UnauthorizedAccessException("Authorization '" + level + "' refused: the Intel DAL stand-in does not unlock");
        }

        public void Authorize(LNodeUncore uncore, string level)
        {
            Authorize(level);
        }

        public void Deauthorize(LNodeUncore uncore)
        {
        }
        #endregion

        #region Fuses
        /// <summary>
        /// Reads the named fuses of the block from the settings "fuse.block.name".
        /// </summary>
        public List<BitData> FuseReadPhysical(LNode node, string fusesBlockName, List<string> fuseNameList)
        {
            return fuseNameList.ConvertAll(fuseName =>
            {
                string key = "fuse." + fusesBlockName + "." + fuseName;
                if (configuration.ContainsKey(key) == false)
                {
                    throw new KeyNotFoundException("Unknown fuse '" + fuseName + "' of block '" + fusesBlockName + "'");
                }
                return new BitData(64, Number(configuration[key]));
            });
        }

        public List<BitData> FuseReadLogical(LNode node, string fusesBlockName, List<string> fuseNameList)
        {
            return FuseReadPhysical(node, fusesBlockName, fuseNameList);
        }
        #endregion
    }
}
