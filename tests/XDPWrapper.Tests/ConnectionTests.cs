/*
 * Tests connection, target information, device lists, run control, stepping, fuses and
 * authorization through ITP2commands on a simulated target. Connect builds the wrapper from the
 * default target configuration. WithConfiguration builds it from a temporary configuration file
 * instead; its callers call Initialize themselves when a test needs it. Test parallelization is
 * turned off because WithConfiguration changes a process-wide environment variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Intel.DAL.Services.ExecutionControl;
using Intel.DAL.Services.TargetTopology;
using Intel.GALDETRO.Wrappers.XDPWrapper;
using Xunit;

// DAL_TARGET_CONFIG is read by every new ITP2commands: tests that set it must not run beside others.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XDPWrapper.Tests
{
    /// <summary>
    /// Connection, target information, device lists, run control, step, fuses and authorization.
    /// </summary>
    public class ConnectionTests
    {
        #region Helpers
        /// <summary>
        /// Creates an ITP2commands on the default target configuration and initializes it.
        /// </summary>
        internal static ITP2commands Connect()
        {
            // Connect calls Initialize before returning, because the target-information calls
            // throw until Initialize has run (see TargetInformationNeedsInitialize).
            ITP2commands itp = new ITP2commands();
            itp.Initialize();
            return itp;
        }

        /// <summary>
        /// Creates an ITP2commands on a target configuration of that text.
        /// </summary>
        internal static ITP2commands WithConfiguration(string text)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            // The ITP2commands constructor reads this variable, so it must be set before
            // construction.
            Environment.SetEnvironmentVariable("DAL_TARGET_CONFIG", path);
            try
            {
                return new ITP2commands();
            }
            finally
            {
                // The variable is cleared and the file deleted as soon as the constructor returns,
                // whether or not it threw. This keeps later Connect calls on the default
                // configuration. It also relies on the target having been built from the file
                // during construction, so the later Initialize call does not read it again.
                Environment.SetEnvironmentVariable("DAL_TARGET_CONFIG", null);
                File.Delete(path);
            }
        }

        private static EExecutionState StateOf(LNodeThread thread)
        {
            // The state is read through the thread's execution-control service; in the simulated
            // target that service is the node itself.
            return ((Node)thread).GetService<IServiceExecutionControl>().ExecutionState;
        }
        #endregion

        [Fact]
        public void InitializeFindsTheConfiguredTopology()
        {
            // The topology works out as 2 packages × 3 cores = 6 cores, × 2 threads = 12 threads,
            // plus one uncore per package (2) and the single chipset.
            ITP2commands itp = WithConfiguration("name = T\nhardware_id = 1\npackages = 2\ncores_per_package = 3\nthreads_per_core = 2\nchipsets = 1\n");
            itp.Initialize();

            Assert.Equal(12, itp.LThreads.Count);
            Assert.Equal(2, itp.LUncores.Count);
            Assert.Equal(6, itp.LCores.Count);
            Assert.IsType<LNodeChipset>(Assert.Single(itp.LChipsets));
        }

        [Fact]
        public void InitializeFailsWithoutThreads()
        {
            // With no packages setting, the package count parses as 0, so no threads are built
            // even though a chipset exists.
            ITP2commands itp = WithConfiguration("name = Empty\nhardware_id = 1\nchipsets = 1\n");

            Exception e = Assert.Throws<Exception>(() => itp.Initialize());
            Assert.Equal("No threads could be found", e.Message);
        }

        [Fact]
        public void TargetInformationComesFromTheConfiguration()
        {
            ITP2commands itp = Connect();

            // These are the name, probe serial number, hardware type and device type of the
            // default configuration that Connect uses.
            Assert.Equal("SimulatedTarget_1S2C2T", itp.GetTargetConfigurationName());
            Assert.Equal("XDP3-0000A1B2", itp.GetXDPSerialNumber());
            Assert.Equal("XDP3", itp.GetHardwareType());
            Assert.Equal("DebugPort", itp.GetDeviceType());
        }

        [Fact]
        public void TargetInformationNeedsInitialize()
        {
            ITP2commands itp = Connect();
            itp.UnInitialize();

            foreach (Func<string> call in new Func<string>[] { itp.GetXDPSerialNumber, itp.GetTargetConfigurationName, itp.GetDeviceType, itp.GetHardwareType })
            {
                Exception e = Assert.Throws<Exception>(() => call());
                Assert.Equal("Call 'Initialize' function first!", e.Message);
            }
            // Calling Initialize again after UnInitialize restores the information calls.
            itp.Initialize();
            Assert.Equal("XDP3-0000A1B2", itp.GetXDPSerialNumber());
        }

        [Fact]
        public void DeviceListsNameEachTapAndUncore()
        {
            ITP2commands itp = Connect();

            // TAPs come first, in depth-first order of the physical tree, where CPU TAPs are built
            // before PCH TAPs; the uncores are appended after them.
            Assert.Equal(new[] { "CPU0_TAP", "PCH0_TAP", "UNCORE0" }, Array.ConvertAll(itp.GetDeviceList(), device => device.ToString()));
            // The uncore list returns the same objects that LUncores holds, not copies.
            Assert.Same(itp.LUncores[0], Assert.Single(itp.GetUncoreDeviceList()));
        }

        [Fact]
        public void RunControlChangesTheThreadsStates()
        {
            ITP2commands itp = Connect();
            // Threads are created running.
            Assert.All(itp.LThreads, thread => Assert.Equal(EExecutionState.Running, StateOf(thread)));

            itp.HaltALL();
            Assert.All(itp.LThreads, thread => Assert.Equal(EExecutionState.Halted, StateOf(thread)));
            itp.GoByIndex(1);
            itp.Go(itp.LThreads[2]);
            // The index given to GoByIndex is a position in LThreads, so threads 1 and 2 now run
            // while threads 0 and 3 stay halted.
            Assert.Equal(new[] { EExecutionState.Halted, EExecutionState.Running, EExecutionState.Running, EExecutionState.Halted },
                itp.LThreads.ConvertAll(StateOf));
            itp.HaltByIndex(1);
            itp.Halt(itp.LThreads[2]);
            Assert.All(itp.LThreads, thread => Assert.Equal(EExecutionState.Halted, StateOf(thread)));

            itp.GoAll();
            Assert.All(itp.LThreads, thread => Assert.Equal(EExecutionState.Running, StateOf(thread)));
            itp.HaltALL();
            itp.ResetTarget();
            // A reset puts every thread back to running, even when all threads were halted
            // beforehand.
            Assert.All(itp.LThreads, thread => Assert.Equal(EExecutionState.Running, StateOf(thread)));
        }

        [Fact]
        public void StepNeedsAHaltedThread()
        {
            ITP2commands itp = Connect();

            // The simulated target refuses a step on a thread that is not halted, and the wrapper
            // reports this as an Exception with this message.
            Exception e = Assert.Throws<Exception>(() => itp.Step(0));
            Assert.Equal("Operation Step() is not completed!", e.Message);

            itp.HaltByIndex(0);
            itp.Step(0);
            // A step leaves the thread halted.
            Assert.Equal(EExecutionState.Halted, StateOf(itp.LThreads[0]));
        }

        [Fact]
        public void FusesReadTheConfiguredValuesInTheOrderAsked()
        {
            ITP2commands itp = Connect();
            List<string> names = new List<string> { "tdp_watts", "max_ratio" };

            // The values come back in the order the names were asked, not in configuration order;
            // the logical read returns the same values.
            Assert.Equal(new ulong[] { 65, 0x2A }, itp.FuseReadPhysical(itp.LUncores[0], "CPU_FUSES", names).ConvertAll(fuse => fuse.ToUInt64()));
            Assert.Equal(new ulong[] { 65, 0x2A }, itp.FuseReadLogical(itp.LUncores[0], "CPU_FUSES", names).ConvertAll(fuse => fuse.ToUInt64()));
            Assert.Throws<KeyNotFoundException>(() => itp.FuseReadPhysical(itp.LUncores[0], "CPU_FUSES", new List<string> { "no_such_fuse" }));
            // A missing block fails the same way as a missing fuse name, because the block name is
            // only part of each setting key.
            Assert.Throws<KeyNotFoundException>(() => itp.FuseReadLogical(itp.LUncores[0], "NO_SUCH_BLOCK", names));
        }

        [Fact]
        public void UnlockIsAlwaysRefused()
        {
            ITP2commands itp = Connect();

            // The simulated target refuses every authorization, with or without an uncore index.
            Assert.Throws<UnauthorizedAccessException>(() => itp.Unlock());
            Assert.Throws<UnauthorizedAccessException>(() => itp.Unlock(0));
            // Lock does not throw, and since nothing is ever authorized, IsLocked reports true.
            itp.Lock(0);
            Assert.True(itp.IsLocked());
        }
    }
}
