/*
 * Drives a target system through a debug-access command library from one class. MasterFrame
 * supplies the services, and Initialize caches the enabled logical threads, cores, uncores and
 * chipsets. The class then offers run control, memory and I/O access, CPU register, MSR, CRB,
 * UCRB, PCU data and PCI configuration access, CPUID, boundary scan, fuse reads, authorization and
 * I2C. Most operations build a fresh job, attach a builder, queue a read or write, run it on a
 * topology node, wait with a timeout, check the receipt status and read the result from the
 * returned data tree. Initialize sets the command sets, services, node lists and the default
 * thread used by nearly every call. I2C depends only on the debug port picked by InitializeI2C,
 * and UnInitialize clears both initialization flags so the next Initialize starts the library
 * again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Intel.DAL.Common.IState;
using Intel.DAL.Services.CommandsLibrary.Orange;
using Intel.DAL.Services.CommandsLibrary.Red;
using Intel.DAL.Services.CommandsLibrary;
using Intel.DAL.Services.CommandsLibrary.Common;
using Intel.DAL.MasterFrame;
using Intel.DAL.Services.TargetTopology;
using Intel.DAL.Services.Job;
using Intel.DAL.Builders;
using Intel.DAL.Common.BinaryUtilities;
using Intel.DAL.Services.ExecutionControl;
using Intel.DAL.Common.DataTree;

namespace Intel.GALDETRO.Wrappers.XDPWrapper
{
    /** @addtogroup XDPWrapper
        @{
    */
    /// <summary>
    /// ITP2 Commands Class.
    /// </summary>
    public class ITP2commands
    {
        #region Constants
        /// <summary>
        /// Wait limit passed to WaitCompletion by the register, MSR, CRB, PCI, step and
        /// boundary-scan jobs: 50 * 1000 = 50000. It is on the same scale as the 10000 used for the
        /// first run in SamplePreload.
        /// </summary>
        private const int JOB_TIME_OUT = 50 * 1000;
        /// <summary>
        /// Shorter wait limit, 15 * 1000 = 15000, used only by I2C. An I2C attempt that does not
        /// finish within it is cancelled and counted toward the retry budget instead of throwing at
        /// once.
        /// </summary>
        private const int JOB_TIME_OUT_I2C = 15 * 1000;
        /// <summary>
        /// I/O port that the PCI helpers write the 32-bit configuration address to, as in the
        /// standard PCI configuration access mechanism that pairs 0xCF8 with 0xCFC.
        /// </summary>
        private const uint CONFIG_ADDRESS = 0xCF8;
        /// <summary>
        /// I/O port through which the PCI helpers move the selected register's data. The low two
        /// bits of the requested offset are added to it so byte and word accesses reach the right
        /// lane of the dword; offset 0x42 uses port 0xCFE.
        /// </summary>
        private const uint CONFIG_DATA = 0xCFC;
        #endregion

        #region Members
        /// <summary>
        /// Set by Initialize and null before it. The memory, I/O, CPUID and reset methods call this
        /// object without checking isInitialized themselves.
        /// </summary>
        private IGeneralCommands generalCommands;
        /// <summary>
        /// Obtained once in the constructor from the commands library service. Initialize, the fuse
        /// readers and the authorization methods all take their command objects from it.
        /// </summary>
        private ICommandSets commandSets;
        /// <summary>
        /// Commands library service. InitializeBase starts it with Initialize and UnInitialize
        /// stops it with Terminate; no other method here calls either.
        /// </summary>
        private IServiceCommandsLibrary control;
        private Intel.DAL.Services.CommandsLibrary.Red.IExecutionCommands execCmd;
        private ICrbCommands crbCommands;
        /// <summary>
        /// Enabled topology nodes cached by Initialize and null until then. HaltByIndex, GoByIndex,
        /// Step, Unlock(int) and Lock index straight into these lists and do no bounds check of
        /// their own.
        /// </summary>
        List<LNodeThread> _lThreads;
        List<LNodeUncore> _lUncores;
        List<LNodeCore> _lCores;
        List<Node> _lChipsets;
        /// <summary>
        /// Topology service saved by Initialize and used by GetTargetConfigurationName;
        /// InitializeI2C fetches its own copy from the framework instead.
        /// </summary>
        IServiceTargetTopology _svcTOPO;
        /// <summary>
        /// Job service saved by Initialize. Each job-based method other than I2C creates a new job
        /// from it on every call, so no job or builder is shared between calls.
        /// </summary>
        IJobService jobService;
        /// <summary>
        /// Default target, set by Initialize to the first enabled thread. Memory, I/O, CPU
        /// register, MSR, PCI and CPUID calls and the debug-port queries all run against it, so on
        /// a target with several threads they reach only this one.
        /// </summary>
        private LNodeThread lnodeThread;
        /// <summary>
        /// Logical topology root; Initialize collects the threads, uncores, cores and chipsets from
        /// it.
        /// </summary>
        private LNodeRoot lnodeRoot;
        /// <summary>
        /// Created once per instance in the constructor; every service used here, including the job
        /// and topology services, is requested from it.
        /// </summary>
        private MasterFrame _mf;
        /// <summary>
        /// Access width left by the last ReadTargetMemory or WriteTargetMemory call, which
        /// overwrite it on every call. A value set through the DataSize property is replaced by the
        /// next memory access.
        /// </summary>
        private DataSize dataSize = DataSize.Byte;
        /// <summary>
        /// Set at the end of a successful Initialize and cleared by UnInitialize. While it is set,
        /// Initialize returns at once; while it is clear, the target-information and fuse methods
        /// throw.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Guards InitializeBase so control.Initialize runs once per session; UnInitialize clears
        /// it together with isInitialized.
        /// </summary>
        private bool isInitializedBase;
        /// <summary>
        /// First enabled debug port found by InitializeI2C. I2C refuses to run while it is null,
        /// and UnInitialize does not clear it.
        /// </summary>
        private PNodeDebugPort debugportToUse;
        #endregion

        #region Constructor
        /******************************************
        *
        * Constructor.
        *
        ******************************************/
        /// <summary>Constructor</summary>
        public ITP2commands()
        {
            // Construction only obtains the framework, the commands library service and its
            // command sets; the library is started later by InitializeBase.
            _mf = new MasterFrame();
            control = _mf.GetService<IServiceCommandsLibrary>();
            // Cached for the lifetime of the instance; Initialize later pulls the general,
            // execution and CRB command sets from it.
            commandSets = control.CommandSets;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the data size.
        /// </summary>
        /// <value>The data size.</value>
        public DataSize DataSize
        {
            get { return dataSize; }
            set { dataSize = value; }
        }

        /// <summary>
        /// Gets the lnode threads. <see cref="ITP2commands"/> class.
        /// </summary>
        /// <value>The lnode thread.</value>
        public List<LNodeThread> LThreads
        {
            // Returns the cached list itself, not a copy, so a caller's changes to it are seen by
            // HaltByIndex, GoByIndex and Step. It is null before Initialize.
            get { return this._lThreads; }
        }
        /// <summary>
        /// Gets the lnode uncores. <see cref="ITP2commands"/> class.
        /// </summary>
        /// <value>The lnode uncore.</value>
        public List<LNodeUncore> LUncores
        {
            // The same list that Unlock(int) and Lock index by their level argument; null before
            // Initialize.
            get { return this._lUncores; }
        }
        /// <summary>
        /// Gets the lnode cores. <see cref="ITP2commands"/> class.
        /// </summary>
        /// <value>The lnode core.</value>
        public List<LNodeCore> LCores
        {
            get { return this._lCores; }
        }
        /// <summary>
        /// Gets the lnode chipsets. <see cref="ITP2commands"/> class.
        /// </summary>
        /// <value>The lnode chipset</value>
        public List<Node> LChipsets
        {
            // Chipsets are stored as plain Node objects, so they can be passed to Idcode, Extest
            // and SamplePreload, which take a Node.
            get { return this._lChipsets; }
        }
        #endregion
                
        #region Initialization
        /******************************************
         *
         * Initialization/Uninitialization API functions.
         *
         ******************************************/
        /// <summary>
        /// Initializes the base.
        /// </summary>
        public void InitializeBase()
        {
            // Idempotent: repeated calls do nothing until UnInitialize clears the flag, so
            // Initialize can call it unconditionally.
            if (isInitializedBase == false)
            {
                control.Initialize();
                isInitializedBase = true;
            }
        }

        /// <summary>
        /// Initializes I2C(call it prior to I2C() function).
        /// </summary>
        public void InitializeI2C()
        {
            try
            {
                // Looks only at the physical topology for enabled debug ports, so it does not need
                // Initialize to have run.
                IServiceTargetTopology svcTopology = this._mf.GetService<IServiceTargetTopology>();
                List<PNodeDebugPort> foundDebugPort = svcTopology.PhysicalRoot.FindDescendants<PNodeDebugPort>(EEnabledType.Enabled);
                // An empty result is reported as an exception. A debug port chosen by an earlier
                // call stays in debugportToUse in that case.
                if (foundDebugPort.Count == 0)
                {
                    throw new Exception("Canot find connected XDP-I2C device!");
                }
                // With several ports connected, I2C traffic goes to whichever port the topology
                // lists first.
                this.debugportToUse = foundDebugPort[0]; //pick up 1st one found
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // A second call returns at once, so the cached lists and default thread keep their
                // values from the first successful call until UnInitialize.
                if (isInitialized)
                {
                    return;
                }
                

                // InitializeBase runs before any command set or service is fetched, so the library
                // has been started when they are requested.
                this.InitializeBase();

                // These three command sets are fetched once here and reused by the run-control,
                // memory, I/O, CPUID and reset methods.
                this.generalCommands = commandSets.GetGeneralCommands();
                this.execCmd = commandSets.GetExecutionCommands();
                this.crbCommands = commandSets.GetCrbCommands();
                this._svcTOPO = this._mf.GetService<IServiceTargetTopology>();
                this.jobService = this._mf.GetService<IJobService>();
                this.lnodeRoot = this._svcTOPO.LogicalRoot;
                // A target with no enabled threads fails here before any list is cached or the
                // flag is set, so a later call tries again from the start. The message is also
                // written to the console.
                if (lnodeRoot.FindRelatedLNodeThreads(EEnabledType.Enabled).Count == 0)
                {
                    Console.WriteLine("No threads could be found");
                    throw new System.Exception("No threads could be found");
                }
                // The thread list is queried again here and cached; the uncore and core lists come
                // from the same root with the same enabled filter.
                this._lThreads = lnodeRoot.FindRelatedLNodeThreads(EEnabledType.Enabled);
                this._lUncores = lnodeRoot.FindRelatedLNodeUncores(EEnabledType.Enabled);
                this._lCores = lnodeRoot.FindRelatedLNodeCores(EEnabledType.Enabled);
                this._lChipsets = lnodeRoot.FindDescendantsByType(typeof(LNodeChipset), EEnabledType.Enabled);
                // The first enabled thread becomes the default target; the check above makes sure
                // index 0 exists.
                lnodeThread = this._lThreads[0];
                isInitialized = true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Enables the sticky mode
        /// </summary>
        public void EnableStickyMode()
        {
        }
        
        /// <summary>
        /// Disables the sticky mode.
        /// </summary>
        public void DisableStickyMode()
        {
        }
        
        /// <summary>
        /// Uninitializes this instance.
        /// </summary>
        public void UnInitialize()
        {
            // The next Initialize restarts the library through InitializeBase and fetches every
            // command set, service and list again. The cached lists and default thread are not
            // reset here and stay readable until then.
            control.Terminate();
            isInitialized = false;
            isInitializedBase = false;
        }
        #endregion

        #region Target Information
        /******************************************
        *
        * Target Information API functions.
        *
        ******************************************/
        /// <summary>
        /// Get Serial Number of the XDP currently in use.
        /// </summary>
        /// <returns>A string that indicates the serial number of the XDP currently used</returns>
        public string GetXDPSerialNumber()
        {
            // Starts empty, and the catch below rethrows, so the method either returns a real ID
            // or throws.
            string retVal = "";
            try
            {
                if (isInitialized == false)
                {
                    throw new Exception("Call 'Initialize' function first!");
                }
                // Walks up from the default thread's JTAG node to its debug-port ancestor and
                // returns that port's hardware ID as text; GetDeviceType and GetHardwareType read
                // the same ancestor.
                retVal = this.lnodeThread.Jtag.FindAncestor<PNodeDebugPort>().HardwareID.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
            return retVal;
        }

        /// <summary>
        /// Get the Name of the Target-config file.
        /// </summary>
        /// <returns></returns>
        public string GetTargetConfigurationName()
        {
            try
            {
                if (isInitialized == false)
                {
                    throw new Exception("Call 'Initialize' function first!");
                }
                // Delegates to the topology service saved by Initialize.
                return this._svcTOPO.GetTargetConfigurationName();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region I2C
        /******************************************
        *
        * I2C API functions.
        *
        ******************************************/
        /// <summary>
        /// I2C the specified dev address.
        /// </summary>
        /// <param name="devAddress">The device address.</param>
        /// <param name="sendStop">if set to <c>true</c> [send stop].</param>
        /// <param name="readSizeInBytes">Size of the read in bytes.</param>
        /// <param name="wrBuffer">The wr buffer.</param>
        /// <returns>return requested number of bytes when successful</returns>
        public byte[] I2C(byte devAddress, bool sendStop, int readSizeInBytes, params byte[] wrBuffer)
        {
            BitData bdRead;
            // Stays null when no read is requested; the read branch below replaces it with a new
            // array of readSizeInBytes bytes.
            byte[] retBuffer = null;

            // The two retry budgets are independent. The loop continues while timeouts stay at 10
            // or fewer and error signals at 4 or fewer, so 11 timeouts or 5 error signals end it,
            // and a mix can run up to 15 attempts.
            int intRetryCount = 10;   // Number of Job retry attempts due to PMC/Debug Port errors
            int intJobTNACount = 4;   // Number of Job retry attempts due to Target-not-connected
            int intJobErrorCount = 0;
            int intErrorSignalCount = 0;

            IExecutionReceipt execReceipt = null;
            IJob i2cJob = null;
            Exception errorException = null;
            try
            {
                // Requires InitializeI2C; the check looks only at debugportToUse, not at
                // isInitialized.
                if (debugportToUse == null)
                {
                    throw new Exception("Call: 'InitializeI2C' prior to this function");
                }
                // Create the JOB and its builder.  Do not re-use the JOB or Builder objects.
                // We will retry the JOB if there is an error. 
                do
                {
                    try
                    {
                        // Reset at the start of each attempt. After the loop it holds an error
                        // only if the last attempt ended with an error signal, so error signals
                        // followed by a successful attempt are discarded.
                        errorException = null;
                        IJobService js = this._mf.GetService<IJobService>();
                        // A new job and builder are made on every attempt, because the timeout and
                        // error-signal paths dispose the previous attempt's job.
                        i2cJob = js.CreateJob("I2CScanJob");
                        IBuilderI2C I2Cbuilder = js.GetBuilder<IBuilderI2C>(i2cJob.Main);

                        if (wrBuffer != null && wrBuffer.Length > 0)
                        {

                            // devAddress is taken in 8-bit form and shifted right to the 7-bit bus
                            // address, so 0xA0 becomes 0x50. The whole write buffer goes out as
                            // one payload of Length * 8 bits, and a null or empty buffer queues no
                            // write phase.
                            I2Cbuilder.Write(new BitData(7, (uint)(devAddress >> 1)), new BitData(wrBuffer.Length * 8, wrBuffer));
                        }

                        if (sendStop)
                        {
                            // The stop is queued after any write phase and before any read phase,
                            // in that order.
                            I2Cbuilder.StopTransaction();
                        }

                        if (readSizeInBytes > 0)
                        {

                            // The read uses the same 7-bit address and asks for readSizeInBytes
                            // bytes; a size of zero or less queues no read.
                            I2Cbuilder.Read(new BitData(7, (uint)(devAddress >> 1)), (uint)readSizeInBytes);
                        }

                        // Runs on the debug port chosen by InitializeI2C rather than on a topology
                        // thread.
                        execReceipt = i2cJob.Execute(debugportToUse);
                        if (execReceipt.WaitCompletion(JOB_TIME_OUT_I2C) == false)
                        {
                            // A timeout cancels and disposes this attempt's job and counts toward
                            // the timeout budget. The continue statement jumps to the loop
                            // condition, so another attempt starts only if both budgets still
                            // allow it.
                            execReceipt.CancelJob();
                            i2cJob.Dispose();
                            intJobErrorCount++;   // retry if Target Not Connected 
                            continue;
                        }
                        else
                            break;   // job retry not required
                    }
                    catch (RDPIErrorSignalReceivedException errorSignal)
                    {
                        // Only this exception type is retried: the job is cancelled and disposed,
                        // and the signal is counted and kept so it can be rethrown if no later
                        // attempt succeeds. Any other exception leaves through the outer handler
                        // at once.
                        execReceipt.CancelJob();
                        i2cJob.Dispose();
                        intErrorSignalCount++;
                        errorException = errorSignal;

                    }
                } while ((intJobErrorCount <= intRetryCount) && (intErrorSignalCount <= intJobTNACount));

                //We have made all retry attempts and still the JOB has an error! 
                if (null != errorException)
                {
                    // Rethrows the error signal from the last attempt. If the loop instead ended
                    // by using up the timeout budget, errorException is null and the status check
                    // below decides the outcome.
                    throw errorException;
                }

                // Any status other than Completed goes to the else branch, which cancels and
                // disposes the job again and throws.
                if (execReceipt.Status == EExecutionStatus.Completed)
                {
                    if (readSizeInBytes > 0)
                    {
                        // Sized from the request, not from the number of payload nodes the job
                        // returned.
                        retBuffer = new byte[readSizeInBytes];
                        TreeNav treeNav = execReceipt.GetDataTree();
                        int readIndex = 0;
                        // Read results sit under a "Read" child with one "Payload" node per byte;
                        // navigation starts at the first payload.
                        treeNav.MoveToChild("Read");

                        treeNav.MoveToChild("Payload", 0);
                        do
                        {
                            bdRead = (BitData)(treeNav.Read());
                            // Each payload contributes only the low 8 bits of its first data word.
                            // A 3-byte read fills retBuffer[0] to retBuffer[2] from three
                            // consecutive payload siblings.
                            retBuffer[readIndex] = (byte)(bdRead.Data[0] & 0xFF);
                            readIndex++;
                        } while (treeNav.MoveToNextSibling() == true);

                        return retBuffer;
                    }
                }
                else
                {
                    execReceipt.CancelJob();
                    i2cJob.Dispose();
                    throw new Exception("Operation I2C is not completed!");
                }
                // Reached when the job completed but no read was requested, so a write-only
                // transfer returns null rather than an empty array.
                return null;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion

        #region FuseReadPhysical / FuseReadLogical
        /******************************************
        *
        * FuseReadPhysical / FuseReadLogical.
        *
        ******************************************/
        /// <summary>
        /// Reads fuses physical.
        /// </summary>
        /// <param name="node">The LNode.</param>
        /// <param name="fusesBlockName">Name of the fuses block.</param>
        /// <param name="fuseNameList">The fuse name list.</param>
        /// <returns>List of fuses</returns>
        public List<BitData> FuseReadPhysical(LNode node, string fusesBlockName, List<string> fuseNameList)
        {
            try
            {
                if (isInitialized == false)
                {
                    throw new Exception("Call 'Initialize' function first!");
                }
                // Fetches the general command set from commandSets again instead of using the
                // cached generalCommands. The node, block name and fuse name list are passed
                // through unchanged.
                return commandSets.GetGeneralCommands().FuseReadPhysical(node, fusesBlockName, fuseNameList);

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads fuses logical.
        /// </summary>
        /// <param name="node">The LNode.</param>
        /// <param name="fusesBlockName">Name of the fuses block.</param>
        /// <param name="fuseNameList">The fuse name list.</param>
        /// <returns>List of fuses</returns>
        public List<BitData> FuseReadLogical(LNode node, string fusesBlockName, List<string> fuseNameList)
        {
            try
            {
                if (isInitialized == false)
                {
                    throw new Exception("Call 'Initialize' function first!");
                }
                // Same delegation as FuseReadPhysical, but to the logical fuse read.
                return commandSets.GetGeneralCommands().FuseReadLogical(node, fusesBlockName, fuseNameList);

            }
            catch (Exception e)
            {
                throw e;
            }
        }
        
        /// <summary>
        /// Gets the type of the device.
        /// </summary>
        /// <returns>a string of device type</returns>
        public string GetDeviceType()
        {
            try
            {
                if (isInitialized == false)
                {
                    throw new Exception("Call 'Initialize' function first!");
                }

                // Reads DeviceType from the debug-port ancestor of the default thread's JTAG node
                // and returns it as text.
                return this.lnodeThread.Jtag.FindAncestor<PNodeDebugPort>().DeviceType.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        
        /// <summary>
        /// Gets the type of the hardware.
        /// </summary>
        /// <returns>a string of hardware type</returns>
        public string GetHardwareType()
        {
            try
            {
                if (isInitialized == false)
                {
                    throw new Exception("Call 'Initialize' function first!");
                }
                // Same ancestor lookup as GetDeviceType, returning HardwareType as text.
                return this.lnodeThread.Jtag.FindAncestor<PNodeDebugPort>().HardwareType.ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region Target Control
        /******************************************
        *
        * Target Control API functions.
        *
        ******************************************/
        /// <summary>
        /// Resets the target.
        /// </summary>
        public void ResetTarget()
        {
            try
            {
                // Issues the library reset with the "target" argument through the cached general
                // commands; like the run-control methods below, it does not check isInitialized.
                this.generalCommands.Reset("target");
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Halts the target.
        /// </summary>
        public void HaltALL()
        {
            try
            {
                // Halts every thread at once, without the per-thread state check that Halt and
                // HaltByIndex make.
                this.execCmd.HaltAll();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Halts target by index.
        /// </summary>
        /// <param name="lnodeThreadIndex">Index of the lnode thread.</param>
        public void HaltByIndex(int lnodeThreadIndex)
        {
            try
            {
                IServiceExecutionControl svcExecCon = this._lThreads[lnodeThreadIndex].GetService<IServiceExecutionControl>();
                // Only a Running thread is halted; a thread that is halted or in any other state
                // is left alone and no error is raised. An index outside _lThreads throws before
                // the state is read.
                if (svcExecCon.ExecutionState == EExecutionState.Running)
                {
                    execCmd.Halt(this._lThreads[lnodeThreadIndex]);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Halts target by lnode thread.
        /// </summary>
        /// <param name="lnodeThread">The lnode thread.</param>
        public void Halt(LNodeThread lnodeThread)
        {
            try
            {

                // Reads the given thread's own execution-control service, so any LNodeThread can
                // be passed, not only one from LThreads.
                IServiceExecutionControl svcExecCon = lnodeThread.GetService<IServiceExecutionControl>();
                if (svcExecCon.ExecutionState == EExecutionState.Running)
                {
                    execCmd.Halt(lnodeThread);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Executes the target.
        /// </summary>
        /// <param name="lnodeThread">The lnode thread.</param>
        public void Go(LNodeThread lnodeThread)
        {
            try
            {
                IServiceExecutionControl svcExecCon = lnodeThread.GetService<IServiceExecutionControl>();
                // Resumes only a Halted thread; a Running thread or any other state makes this
                // call do nothing.
                if (svcExecCon.ExecutionState == EExecutionState.Halted)
                {
                    execCmd.Go(lnodeThread);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        
        /// <summary>
        /// Gos the target.
        /// </summary>
        /// <param name="lnodeThreadIndex">Index of the lnode thread.</param>
        public void GoByIndex(int lnodeThreadIndex)
        {
            try
            {
                // Same state check as Go, applied to the thread at the given index in the cached
                // list.
                IServiceExecutionControl svcExecCon = this._lThreads[lnodeThreadIndex].GetService<IServiceExecutionControl>();
                if (svcExecCon.ExecutionState == EExecutionState.Halted)
                {
                    execCmd.Go(this._lThreads[lnodeThreadIndex]);
                }
            }
            catch (Exception e)
            {
                throw e;
            }

        }
        
        /// <summary>
        /// Gos all.
        /// </summary>
        public void GoAll()
        {
            try
            {
                // Resumes all threads without checking their states first.
                execCmd.GoAll();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region Memory
        /******************************************
        *
        * Memory API functions.
        *
        ******************************************/
        /// <summary>
        /// Reads the target memory.
        /// </summary>
        /// <param name="address">Linear address</param>
        /// <param name="size">Size in bytes</param>
        /// <returns>a byte array of data read from memory</returns>
        public byte[] ReadTargetMemory(ulong address, int size)
        {
            BitData bdRead;
            byte[] retBuffer = null;
            try
            {
                // The result buffer is sized in bytes before size is turned into an element count
                // below.
                retBuffer = new byte[size];

                // Picks the widest width that divides the byte count and turns size into an
                // element count: 24 gives Qword x3, 12 gives Dword x3, 6 gives Word x3, and 7 goes
                // to the byte loop. A size of 0 takes the Qword branch with a count of 0.
                if (size % 8 == 0)
                {
                    dataSize = DataSize.Qword;
                    size /= 8;
                }
                else if (size % 4 == 0)
                {
                    dataSize = DataSize.Dword;
                    size /= 4;
                }
                else if (size % 2 == 0)
                {
                    dataSize = DataSize.Word;
                    size /= 2;
                }
                else
                {
                    dataSize = DataSize.Byte;
                    // Odd byte counts are read with one Memblock call per byte, moving the virtual
                    // address up by one each time. Size 3 at address A reads A, A+1 and A+2 in
                    // three separate requests.
                    for (int i = 0; i < size; i++)
                    {
                        Address addr = new Address(address++, Address.AddressType.Virtual);
                        bdRead = generalCommands.Memblock(lnodeThread, addr, 1, (uint)dataSize);
                        // Only the low 8 bits of each single-byte result are kept.
                        retBuffer[i] = (byte)(bdRead.Data[0] & 0xFF);
                    }
                    return retBuffer;
                }

                Address adr = new Address(address, Address.AddressType.Virtual);
                // Even byte counts are read in one request at the virtual address, asking for size
                // elements of the chosen width.
                bdRead = generalCommands.Memblock(lnodeThread, adr, (uint)size, (uint)dataSize);
                // The byte count given to ReadByteArray is the element count times the numeric
                // value of dataSize.
                return bdRead.ReadByteArray(0, (size * (int)dataSize));
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Writes the target memory.
        /// </summary>
        /// <param name="address">Linear address</param>
        /// <param name="buffer">data to write to memory</param>
        /// <param name="size">size of buffer</param>
        public void WriteTargetMemory(ulong address, byte[] buffer, int size)
        {
            // The payload is built from size * 8 bits of buffer and the address is marked virtual,
            // both before the size check below runs.
            BitData bdWrite = new BitData(size * 8, buffer);
            Address adr = new Address(address, Address.AddressType.Virtual);
            try
            {
                // Rejects a size larger than the buffer.
                if (size > buffer.Length)
                {
                    throw new Exception("Requested size can not be bigger than buffer size!");
                }

                // Same width choice as ReadTargetMemory: size becomes an element count of the
                // widest width that divides it, so 10 bytes become Word x5.
                if (size % 8 == 0)
                {
                    dataSize = DataSize.Qword;
                    size /= 8;
                }
                else if (size % 4 == 0)
                {
                    dataSize = DataSize.Dword;
                    size /= 4;
                }
                else if (size % 2 == 0)
                {
                    dataSize = DataSize.Word;
                    size /= 2;
                }
                else
                {
                    // Unlike ReadTargetMemory, an odd size is written in a single Memblock call
                    // with Byte width and a count equal to the byte count.
                    dataSize = DataSize.Byte;
                }

                // One call on the default thread, passing the element count, the width and the
                // prepared payload.
                generalCommands.Memblock(lnodeThread, adr, (uint)size, (uint)dataSize, bdWrite);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads the target io.
        /// </summary>
        /// <param name="address">IO address.</param>
        /// <param name="size">Size in bytes</param>
        /// <returns>A byte array of data read from IO</returns>
        public byte[] ReadTargetIO(uint address, int size)
        {
            uint ioData = 0;
            byte[] retBuffer = null;
            byte[] data = null;
            try
            {
                retBuffer = new byte[size];
                // Sizes 1, 2 and 4 map to a single byte, word or dword port read. Any other size,
                // such as 3 or 8, is read byte by byte, and a size of 0 runs that loop zero times
                // and returns an empty array.
                if (size == 1)
                {
                    ioData = generalCommands.Port(lnodeThread, address);
                }
                else if (size == 2)
                {
                    ioData = generalCommands.Wport(lnodeThread, address);
                }
                else if (size == 4)
                {
                    ioData = generalCommands.Dport(lnodeThread, address);
                }
                else
                {
                    for (int i = 0; i < size; i++)
                    {
                        // Byte i comes from its own Port call at address + i, keeping the low 8
                        // bits.
                        ioData = generalCommands.Port(lnodeThread, address++);
                        retBuffer[i] = (byte)(ioData & 0xFF);
                    }
                    return retBuffer;
                }
                // BitConverter follows the host byte order and the first size bytes are copied; on
                // a little-endian host, a word read returning 0x1234 yields {0x34, 0x12}.
                data = BitConverter.GetBytes(ioData);
                Buffer.BlockCopy(data, 0, retBuffer, 0, size);
                return retBuffer;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes the target io.
        /// </summary>
        /// <param name="address">IO address.</param>
        /// <param name="buffer">buffer.</param>
        /// <param name="size">size.</param>
        public void WriteTargetIO(uint address, byte[] buffer, int size)
        {
            try
            {
                // Mirror of ReadTargetIO: sizes 1, 2 and 4 become one byte, word or dword port
                // write, and other sizes write one byte per port.
                if (size == 1)
                {
                    generalCommands.Port(lnodeThread, address, buffer[0]);
                    return;
                }
                else if (size == 2)
                {
                    // Builds the word from buffer[0] and buffer[1] in host byte order, so on a
                    // little-endian host {0x34, 0x12} is written as 0x1234.
                    ushort wordData = BitConverter.ToUInt16(buffer, 0);
                    generalCommands.Wport(lnodeThread, address, wordData);
                    return;
                }
                else if (size == 4)
                {
                    // Builds the dword from the first four buffer bytes under the same byte-order
                    // rule.
                    uint dwordData = BitConverter.ToUInt32(buffer, 0);
                    generalCommands.Dport(lnodeThread, address, dwordData);
                    return;
                }
                else
                {
                    // Byte i of buffer goes to port address + i; a size of 0 writes nothing.
                    for (int i = 0; i < size; i++)
                    {
                        generalCommands.Port(lnodeThread, address++, buffer[i]);
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region CPU Registers
        /******************************************
        *
        * CPU Register API functions.
        *
        ******************************************/
        /// <summary>
        /// Read CPU register.
        /// </summary>
        /// <param name="registerName">The string of the name of the register.</param>
        /// <returns>Uint64 of the register's value</returns>
        public ulong ReadCpuRegister(string registerName)
        {
            ulong readData = 0;
            try
            {
                // Builds a state job that reads the named register, runs it on the default thread
                // and waits up to JOB_TIME_OUT.
                IJob stateJob = jobService.CreateJob("SomeJob");
                IBuilderState builderState = (IBuilderState)jobService.GetBuilder(typeof(IBuilderState), stateJob.Main);
                builderState.Read(registerName);

                IExecutionReceipt stateReceipt = stateJob.Execute(lnodeThread);
                if (stateReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    // On timeout, the receipt's ExecutionException is thrown.
                    throw stateReceipt.ExecutionException;
                }
                // A status other than Completed is not treated as an error here: the method
                // returns 0, unlike WriteCpuRegister, which throws.
                if (stateReceipt.Status == EExecutionStatus.Completed)
                {
                    IStateNav nav = stateReceipt.GetData();
                    BitData valRead = (BitData)(((IStateAccess)nav).Read(registerName));
                    // The value is looked up in the returned state data by the same name used in
                    // the request and converted to 64 bits.
                    readData = valRead.ToUInt64();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return readData;
        }

        public void WriteCpuRegister(string registerName, ulong registerValue)
        {
            try
            {
                IJob stateJob = jobService.CreateJob("SomeJob");
                IBuilderState builderState = (IBuilderState)jobService.GetBuilder(typeof(IBuilderState), stateJob.Main);
                // The value is sent as a 64-bit BitData whatever the register's own width.
                builderState.Write(registerName, new BitData(64, registerValue));
                IExecutionReceipt stateReceipt = stateJob.Execute(lnodeThread);
                if (stateReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw stateReceipt.ExecutionException;
                }
                if (stateReceipt.Status != EExecutionStatus.Completed)
                {
                    // Unlike ReadCpuRegister, a finished job whose status is not Completed raises
                    // an exception here.
                    throw new Exception("Operation WriteCpuRegister is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Read MSR register
        /// </summary>
        /// <param name="address">Uint32 of the register address.</param>
        /// <returns>Uint64 of the register's value</returns>
        public ulong ReadMSR(uint address)
        {
            ulong readData = 0;
            // Unlike the other job methods, ReadMSR has no try/catch, so its exceptions reach the
            // caller directly.
            IJob msrJob = jobService.CreateJob("READ_MSR_REGISTER");
            IBuilderState builderState = (IBuilderState)jobService.GetBuilder(typeof(IBuilderState), msrJob.Main);
            // The MSR is named by a formatted address expression with eight lower-case hex digits;
            // 0x123 becomes "msr._address(0x00000123)".
            builderState.Read(string.Format("msr._address(0x{0:x8})", address));
            IExecutionReceipt msrReceipt = msrJob.Execute(lnodeThread);
            if (msrReceipt.WaitCompletion(JOB_TIME_OUT) == false)
            {
                throw msrReceipt.ExecutionException;
            }
            if (msrReceipt.Status == EExecutionStatus.Completed)
            {
                IStateNav nav = msrReceipt.GetData();
                // The value is taken from the first child of the returned state data; a result
                // with no child is reported with the address.
                if (nav.MoveToFirstChild() == true)
                {
                    BitData valRead = (BitData)(((IStateAccess)nav).Read());
                    // Data[1] supplies the high 32 bits and Data[0] the low 32 bits: words 0x1 and
                    // 0x2 give 0x0000000100000002.
                    readData = valRead.Data[1];
                    readData = (readData << 32) | valRead.Data[0];
                    return readData;
                }
                else
                {
                    throw new Exception(string.Format("Cannot read MSR register address:{0:x8}!", address));
                }
            }
            else
            {
                throw new Exception("Operation ReadMSR is not completed!");
            }

        }

        ///<summary>
        /// Write MSR register.
        /// </summary>
        /// <param name="address">Uint32 of the register address.</param>
        /// <param name="data">Uint64 of the register's value</param>
        public void WriteMSR(uint address, ulong data)
        {
            try
            {
                // The 64-bit value is written to the same address expression that ReadMSR reads.
                BitData bdMSR = new BitData(64, data);
                IJob msrJob = jobService.CreateJob("WRITE_MSR_REGISTER");
                IBuilderState builderState = (IBuilderState)jobService.GetBuilder(typeof(IBuilderState), msrJob.Main);
                builderState.Write(string.Format("msr._address(0x{0:x8})", address), bdMSR);
                IExecutionReceipt msrReceipt = msrJob.Execute(lnodeThread);
                if (msrReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw msrReceipt.ExecutionException;
                }
                if (msrReceipt.Status != EExecutionStatus.Completed)
                {
                    // A finished job whose status is not Completed is reported as an error.
                    throw new Exception("'WriteMSR' Operation is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Idcode.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>IDCODE</returns>
        public uint Idcode(Node device)
        {
            try
            {
                BitData readData;
                IJob tapJob = jobService.CreateJob("TAP_FUNCTIONS");
                IBuilderTapCmdReg builderTapCmdReg = (IBuilderTapCmdReg)jobService.GetBuilder(typeof(IBuilderTapCmdReg), tapJob.Main);
                // Queues a read of the register named "idcode" through the TAP command-register
                // builder.
                builderTapCmdReg.RegRead("idcode");
                // Runs on whatever Node is passed; the chipsets cached in LChipsets are Node
                // objects as well.
                IExecutionReceipt tapReceipt = tapJob.Execute(device);
                if (tapReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw tapReceipt.ExecutionException;
                }
                if (tapReceipt.Status == EExecutionStatus.Completed)
                {
                    IStateNav nav = tapReceipt.GetData();
                    if (nav.MoveToFirstChild() == true)
                    {
                        readData = (BitData)(((IStateAccess)nav).Read());
                        // Returns only the first 32-bit data word of the register.
                        return readData.Data[0];
                    }
                    else
                    {
                        throw new Exception("Cannot read IDCODE!");
                    }
                }
                else
                {
                    throw new Exception("Operation Idcode is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region CRB
        /// <summary>
        /// Reads the CRB.
        /// </summary>
        /// <param name="lnodeThread">The lnode thread.</param>
        /// <param name="address">The address.</param>
        /// <returns></returns>
        public uint ReadCRB32(LNode lnodeThread, uint address)
        {
            RegParameter rp;
            // The register address is the name CRB32 plus an addr parameter and a tid parameter
            // fixed at 0; WriteCRB32 builds the same address.
            RegAddress regAddress = new RegAddress("CRB32");
            rp = new RegParameter("addr", address);
            regAddress.AddParameter(rp);
            rp = new RegParameter("tid", 0);
            regAddress.AddParameter(rp);

            try
            {
                BitData readData;
                IJob crbJob = jobService.CreateJob("READ_CRB32_REGISTER");
                IBuilderRegBus builderRegBus = (IBuilderRegBus)jobService.GetBuilder(typeof(IBuilderRegBus), crbJob.Main);
                builderRegBus.Read(regAddress);
                // The parameter named lnodeThread hides the field of the same name, so the job
                // runs on the node the caller passes, not on the default thread.
                IExecutionReceipt crbReceipt = crbJob.Execute(lnodeThread);
                if (crbReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw crbReceipt.ExecutionException;
                }
                if (crbReceipt.Status == EExecutionStatus.Completed)
                {
                    IStateNav nav = crbReceipt.GetData();
                    if (nav.MoveToFirstChild() == true)
                    {
                        // Reads the "data" field of the first child of the result and returns its
                        // first 32-bit word.
                        readData = (BitData)(((IStateAccess)nav).Read("data"));
                        return readData.Data[0];
                    }
                    else
                    {
                        throw new Exception(string.Format("Cannot read CRB register address:{0:x8}!", address));
                    }
                }
                else
                {
                    throw new Exception("Operation ReadCRB32 is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Single-steps the lnode thread.
        /// </summary>
        /// <param name="lnodeThreadIndex">Index of the lnode thread.</param>
        public void Step(int lnodeThreadIndex)
        {
            try
            {
                IJob sstepJob = jobService.CreateJob("Step");
                IBuilderBreakManager builderRC = (IBuilderBreakManager)jobService.GetBuilder(typeof(IBuilderBreakManager), sstepJob.Main);
                // Requests a redirection break named "SSTEP" through the break manager, then runs
                // that job on the chosen thread and waits for it.
                builderRC.RequestBreak(new RedirectionBreak("SSTEP"));

                // Uses the LThreads property, so it needs Initialize to have run and an index
                // within the enabled-thread list.
                IExecutionReceipt sstepReceipt = sstepJob.Execute(LThreads[lnodeThreadIndex]);
                if (sstepReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw sstepReceipt.ExecutionException;
                }
                if (sstepReceipt.Status != EExecutionStatus.Completed)
                {
                    throw new Exception("Operation Step() is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes the CRB.
        /// </summary>
        /// <param name="lnodeThread">The lnode thread.</param>
        /// <param name="address">The address.</param>
        /// <param name="data">The data.</param>
        public void WriteCRB32(LNode lnodeThread, uint address, uint data)
        {
            RegParameter rp;
            RegAddress regAddressW = new RegAddress("CRB32");
            rp = new RegParameter("addr", address);
            regAddressW.AddParameter(rp);
            rp = new RegParameter("tid", 0);
            regAddressW.AddParameter(rp);
            // The data is packed as 32 bits; the register address matches ReadCRB32.
            BitData bdCRB = new BitData(32, data);

            try
            {
                IJob crbJob = jobService.CreateJob("WRITE_CRB32_REGISTER");
                IBuilderRegBus builderRegBus = (IBuilderRegBus)jobService.GetBuilder(typeof(IBuilderRegBus), crbJob.Main);
                builderRegBus.Write(regAddressW, bdCRB);
                // As in ReadCRB32, the parameter hides the default-thread field, so the write goes
                // to the node passed in.
                IExecutionReceipt crbReceipt = crbJob.Execute(lnodeThread);
                if (crbReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw crbReceipt.ExecutionException;
                }
                if (crbReceipt.Status != EExecutionStatus.Completed)
                {
                    throw new Exception("Operation WriteCRB32 is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads the CRB.
        /// </summary>
        /// <param name="lnodeThread">The lnode thread.</param>
        /// <param name="address">The address.</param>
        /// <returns></returns>
        public ulong ReadCRB64(LNode lnodeThread, uint address)
        {
            RegParameter rp;
            // Same two-parameter address as ReadCRB32, under the CRB64 name.
            RegAddress regAddress = new RegAddress("CRB64");
            rp = new RegParameter("addr", address);
            regAddress.AddParameter(rp);
            rp = new RegParameter("tid", 0);
            regAddress.AddParameter(rp);

            try
            {
                BitData readData;
                IJob crbJob = jobService.CreateJob("READ_CRB64_REGISTER");
                IBuilderRegBus builderRegBus = (IBuilderRegBus)jobService.GetBuilder(typeof(IBuilderRegBus), crbJob.Main);
                builderRegBus.Read(regAddress);
                IExecutionReceipt crbReceipt = crbJob.Execute(lnodeThread);
                if (crbReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw crbReceipt.ExecutionException;
                }
                if (crbReceipt.Status == EExecutionStatus.Completed)
                {
                    IStateNav nav = crbReceipt.GetData();
                    if (nav.MoveToFirstChild() == true)
                    {
                        readData = (BitData)(((IStateAccess)nav).Read("data"));
                        // The cast to ulong comes before the shift, because C# uses a shift count
                        // of 0 when a 32-bit value is shifted by 32, and the high word would not
                        // reach the upper half. Words 0xA and 0xB give 0x0000000A0000000B.
                        return ((ulong)readData.Data[1] << 32) | readData.Data[0];
                    }
                    else
                    {
                        throw new Exception(string.Format("Cannot read CRB register address:{0:x8}!", address));
                    }
                }
                else
                {
                    throw new Exception("Operation ReadCRB64 is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes the CRB
        /// </summary>
        /// <param name="lnodeThread">The lnode thread.</param>
        /// <param name="address">The address.</param>
        /// <param name="data">The data.</param>
        public void WriteCRB64(LNode lnodeThread, uint address, ulong data)
        {
            RegParameter rp;
            RegAddress regAddressW = new RegAddress("CRB64");
            rp = new RegParameter("addr", address);
            regAddressW.AddParameter(rp);
            rp = new RegParameter("tid", 0);
            regAddressW.AddParameter(rp);
            // The 64-bit value goes out in one write to the CRB64 address built with the same
            // parameters as ReadCRB64.
            BitData bdCRB = new BitData(64, data);

            try
            {
                IJob crbJob = jobService.CreateJob("WRITE_CRB64_REGISTER");
                IBuilderRegBus builderRegBus = (IBuilderRegBus)jobService.GetBuilder(typeof(IBuilderRegBus), crbJob.Main);
                builderRegBus.Write(regAddressW, bdCRB);
                IExecutionReceipt crbReceipt = crbJob.Execute(lnodeThread);
                if (crbReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw crbReceipt.ExecutionException;
                }
                if (crbReceipt.Status != EExecutionStatus.Completed)
                {
                    throw new Exception("Operation WriteCRB64 is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads the UCRB.
        /// </summary>
        /// <param name="uncoreDevice">The uncore device.</param>
        /// <param name="address">The address.</param>
        /// <returns></returns>
        public uint ReadUCRB32(LNodeUncore uncoreDevice, uint address)
        {
            RegParameter rp;
            RegAddress regAddress = new RegAddress("UCRB32");
            rp = new RegParameter("addr", address);
            regAddress.AddParameter(rp);
            rp = new RegParameter("coreid", 0);
            regAddress.AddParameter(rp);
            rp = new RegParameter("threadid", 0);
            regAddress.AddParameter(rp);
            // coreid and threadid are fixed at 0, and dstport comes from the upper bits of the
            // address: 0x00120340 >> 16 gives dstport 0x12, while addr keeps the full value.
            rp = new RegParameter("dstport", address >> 16);
            regAddress.AddParameter(rp);

            try
            {
                BitData readData;
                IJob ucrbJob = jobService.CreateJob("READ_UCRB32_REGISTER");
                IBuilderRegBus builderRegBus = (IBuilderRegBus)jobService.GetBuilder(typeof(IBuilderRegBus), ucrbJob.Main);
                builderRegBus.Read(regAddress);
                // Runs on the given uncore node rather than on a thread.
                IExecutionReceipt ucrbReceipt = ucrbJob.Execute(uncoreDevice);
                if (ucrbReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw ucrbReceipt.ExecutionException;
                }
                if (ucrbReceipt.Status == EExecutionStatus.Completed)
                {
                    IStateNav nav = ucrbReceipt.GetData();
                    if (nav.MoveToFirstChild() == true)
                    {
                        readData = (BitData)(((IStateAccess)nav).Read("data"));
                        // Only the first 32-bit word of the "data" field is returned.
                        return readData.Data[0];
                    }
                    else
                    {
                        throw new Exception(string.Format("Cannot read UCRB register address:{0:x8}!", address));
                    }
                }
                else
                {
                    throw new Exception("Operation ReadUCRB32 is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads the UCRB.
        /// </summary>
        /// <param name="uncoreDevice">The uncore device.</param>
        /// <param name="address">The address.</param>
        /// <returns></returns>
        public ulong ReadUCRB64(LNodeUncore uncoreDevice, uint address)
        {
            ulong readData = 0;
            RegParameter rp;
            // Same four parameters as ReadUCRB32, including dstport = address >> 16, under the
            // UCRB64 name.
            RegAddress regAddress = new RegAddress("UCRB64");
            rp = new RegParameter("addr", address);
            regAddress.AddParameter(rp);
            rp = new RegParameter("coreid", 0);
            regAddress.AddParameter(rp);
            rp = new RegParameter("threadid", 0);
            regAddress.AddParameter(rp);
            rp = new RegParameter("dstport", address >> 16);
            regAddress.AddParameter(rp);

            try
            {
                BitData bdUCRB;
                IJob ucrbJob = jobService.CreateJob("READ_UCRB64_REGISTER");
                IBuilderRegBus builderRegBus = (IBuilderRegBus)jobService.GetBuilder(typeof(IBuilderRegBus), ucrbJob.Main);
                builderRegBus.Read(regAddress);
                IExecutionReceipt ucrbReceipt = ucrbJob.Execute(uncoreDevice);
                if (ucrbReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw ucrbReceipt.ExecutionException;
                }
                if (ucrbReceipt.Status == EExecutionStatus.Completed)
                {
                    IStateNav nav = ucrbReceipt.GetData();
                    if (nav.MoveToFirstChild() == true)
                    {
                        bdUCRB = (BitData)(((IStateAccess)nav).Read("data"));
                        readData = bdUCRB.Data[1];
                        // Same high and low assembly as ReadMSR: Data[1] is widened to 64 bits in
                        // readData first, then shifted and combined with Data[0].
                        readData = (readData << 32) | bdUCRB.Data[0];
                        return readData;
                    }
                    else
                    {
                        throw new Exception(string.Format("Cannot read UCRB64 register address:{0:x8}!", address));
                    }
                }
                else
                {
                    throw new Exception("Operation ReadUCRB64 is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes the UCRB.
        /// </summary>
        /// <param name="uncoreDevice">The uncore device.</param>
        /// <param name="address">The address.</param>
        /// <param name="data">The data.</param>
        public void WriteUCRB32(LNodeUncore uncoreDevice, uint address, uint data)
        {
            RegParameter rp;
            RegAddress regAddressW = new RegAddress("UCRB32");
            rp = new RegParameter("addr", address);
            regAddressW.AddParameter(rp);
            rp = new RegParameter("coreid", 0);
            regAddressW.AddParameter(rp);
            rp = new RegParameter("threadid", 0);
            regAddressW.AddParameter(rp);
            rp = new RegParameter("dstport", address >> 16);
            regAddressW.AddParameter(rp);
            // The address carries the same four parameters as ReadUCRB32, including dstport =
            // address >> 16, and the data is packed as 32 bits.
            BitData bdUCRB = new BitData(32, data);

            try
            {
                IJob ucrbJob = jobService.CreateJob("WRITE_CRB32_REGISTER");
                IBuilderRegBus builderRegBus = (IBuilderRegBus)jobService.GetBuilder(typeof(IBuilderRegBus), ucrbJob.Main);
                builderRegBus.Write(regAddressW, bdUCRB);
                // Runs on the uncore node passed in, like the UCRB reads.
                IExecutionReceipt ucrbReceipt = ucrbJob.Execute(uncoreDevice);
                if (ucrbReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw ucrbReceipt.ExecutionException;
                }
                if (ucrbReceipt.Status != EExecutionStatus.Completed)
                {
                    throw new Exception("Operation WriteUCRB32 is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region Boundary Scan
        #region Extest
        /// <summary>
        /// Extests the specified device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="numberOfBits">The number of bits.</param>
        /// <param name="IRopcode">The IRopcode.</param>
        /// <param name="writeArray">The write array.</param>
        public void Extest(Node device, uint numberOfBits, uint IRopcode, byte[] writeArray)
        {
            try
            {
                IJob jtagJob = jobService.CreateJob("EXTEST_REGISTER");
                IBuilderJtag builderJtag = (IBuilderJtag)jobService.GetBuilder(typeof(IBuilderJtag), jtagJob.Main);

                // Shifts the opcode into the instruction register as 8 bits, then shifts
                // numberOfBits of writeArray through the data register. Both shifts pass false as
                // the last argument, and no data is read back afterwards.
                builderJtag.Shift(EJtagState.IRShift, 8, new BitData(8, IRopcode), false);
                builderJtag.Shift(EJtagState.DRShift, numberOfBits, new BitData((int)numberOfBits, writeArray), false);

                IExecutionReceipt jtagReceipt = jtagJob.Execute(device);
                if (jtagReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw jtagReceipt.ExecutionException;
                }

                // A finished job whose status is not Completed is reported as an error.
                if (jtagReceipt.Status != EExecutionStatus.Completed)
                {
                    throw new Exception("Operation Extest is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region SampPreLoad
        /// <summary>
        /// Samples the preload.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="numberOfBits">The number of bits.</param>
        /// <param name="IRopcode">The IRopcode.</param>
        public byte[] SamplePreload(Node device, uint numberOfBits, uint IRopcode)
        {
            uint BIT_BOUNDARY = 8;
            try
            {
                BitData bdRead;
                // The fill buffer is numberOfBits / 8 + 1 bytes long: 20 bits give 3 bytes, and 16
                // bits also give 3.
                byte[] dataToWrite = new byte[numberOfBits / BIT_BOUNDARY + 1];
                int bytePtr;
                // Every bit shifted in is set to 1.
                for (bytePtr = 0; bytePtr < dataToWrite.Length; bytePtr++)
                {
                    dataToWrite[bytePtr] = 0xFF;
                }
                IJob jtagJob = jobService.CreateJob("EXTEST_REGISTER");
                IBuilderJtag builderJtag = (IBuilderJtag)jobService.GetBuilder(typeof(IBuilderJtag), jtagJob.Main);

                builderJtag.Shift(EJtagState.IRShift, 8, new BitData(8, IRopcode), false);
                // Same instruction and data shifts as Extest, except that the data shift passes
                // true as its last argument and its result is read back below.
                builderJtag.Shift(EJtagState.DRShift, numberOfBits, new BitData((int)numberOfBits, dataToWrite), true);

                IExecutionReceipt jtagReceipt = jtagJob.Execute(device);
                // The job is run twice. The first run is waited on for up to 10000 and its outcome
                // is ignored; only the second run, waited on with JOB_TIME_OUT, supplies the
                // returned data.
                jtagReceipt.WaitCompletion(10000);
                jtagReceipt = jtagJob.Execute(device);
                if (jtagReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw jtagReceipt.ExecutionException;
                }
                if (jtagReceipt.Status == EExecutionStatus.Completed)
                {
                    IStateNav nav = jtagReceipt.GetData();
                    if (nav.MoveToFirstChild() == true)
                    {
                        bdRead = (BitData)(((IStateAccess)nav).Read());
                        // Returns BitSize / 8 bytes using integer division, so a 20-bit result
                        // comes back as 2 bytes.
                        return bdRead.ReadByteArray(0, (bdRead.BitSize / 8));
                    }
                    else
                    {
                        throw new Exception("Cannot read SamplePreload register!");
                    }
                }
                else
                {
                    throw new Exception("Operation SamplePreload is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion
        #endregion

        #region Misc
        /******************************************
        *
        * Misc API functions.
        *
        ******************************************/
        /// <summary>
        /// Gets the device list.
        /// </summary>
        /// <returns>An array of Devices which include TAP and uncore devices</returns>
        public Device[] GetDeviceList()
        {
            try
            {
                // Passes straight through to the commands library without checking either
                // initialization flag.
                return this.control.GetDevices();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Gets the uncore device list.
        /// </summary>
        /// <returns>An array of LNodeUncores </returns>
        public LNodeUncore[] GetUncoreDeviceList()
        {
            try
            {
                // Passes straight through to the commands library; unlike LUncores, it is not the
                // list cached by Initialize.
                return this.control.GetUncores();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Unlocks this instance.
        /// </summary>
        /// <param name="level">The level.</param>
        public void Unlock(int level)
        {
            Intel.DAL.Services.CommandsLibrary.Red.IAuthorizationCommands auth = commandSets.GetAuthorizationCommands();
            try
            {
                // Authorizes at the "red" level against the uncore at index level only when not
                // already authorized, so a repeated call does nothing.
                if (auth.IsAuthorized("red") == false)
                {
                    auth.Authorize(_lUncores[level], "red");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Unlocks this instance.
        /// </summary>
        public void Unlock()
        {
            Intel.DAL.Services.CommandsLibrary.Red.IAuthorizationCommands auth = commandSets.GetAuthorizationCommands();
            try
            {
                // Tries a target-wide authorization first. If that throws for any reason, it falls
                // back to Unlock(0), which authorizes against the first cached uncore and so
                // relies on Initialize having filled _lUncores; exceptions from the fallback
                // propagate.
                if (auth.IsAuthorized("red") == false)
                {
                    auth.Authorize("red");
                }
            }
            catch (Exception)
            {
                Unlock(0);
            }
        }

        /// <summary>
        /// Locks the specified level.
        /// </summary>
        /// <param name="level">The level.</param>
        public void Lock(int level)
        {
            Intel.DAL.Services.CommandsLibrary.Red.IAuthorizationCommands auth = commandSets.GetAuthorizationCommands();
            try
            {
                // Deauthorizes through the uncore at index level only while authorized. When not
                // authorized it returns without touching _lUncores, so the index is never checked
                // in that case.
                if (auth.IsAuthorized("red") == true)
                {
                    auth.Deauthorize(_lUncores[level]);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Determines whether this instance is locked.
        /// </summary>
        /// <returns>true if not authorized</returns>
        public bool IsLocked()
        {
            Intel.DAL.Services.CommandsLibrary.Red.IAuthorizationCommands auth = commandSets.GetAuthorizationCommands();
            // Locked means not authorized at the "red" level, and the library is asked on every
            // call rather than a cached flag.
            return !auth.IsAuthorized("red");
        }

        /// <summary>
        /// Reads the PCU data.
        /// </summary>
        /// <param name="uncoreNode">The uncore node.</param>
        /// <param name="register">The register.</param>
        /// <returns></returns>
        public uint ReadPcuData(LNodeUncore uncoreNode, uint register)
        {
            try
            {
                BitData bdRead;
                RegAddress regAddress = new RegAddress("PCUDATA");
                // The PCUDATA address takes a single addr parameter, passed as a 32-bit BitData
                // rather than a plain integer as in the CRB helpers.
                regAddress.AddParameter(new RegParameter("addr", new BitData(32, register)));
                IJob pcudataJob = jobService.CreateJob("PcudataRead");
                IBuilderRegBus builderRegBus = (IBuilderRegBus)jobService.GetBuilder(typeof(IBuilderRegBus), pcudataJob.Main);
                builderRegBus.Read(regAddress);
                // Runs on the given uncore node; the value comes from the "data" field of the
                // first child of the result.
                IExecutionReceipt pcudataReceipt = pcudataJob.Execute(uncoreNode);
                if (pcudataReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw pcudataReceipt.ExecutionException;
                }
                if (pcudataReceipt.Status == EExecutionStatus.Completed)
                {
                    IStateNav nav = pcudataReceipt.GetData();
                    if (nav.MoveToFirstChild() == true)
                    {
                        bdRead = (BitData)(((IStateAccess)nav).Read("data"));
                        return bdRead.Data[0];
                    }
                    else
                    {
                        throw new Exception("Cannot read PCUDATA register!");
                    }
                }
                else
                {
                    throw new Exception("Operation PCUDATA read is not completed!");
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes the PCU data.
        /// </summary>
        /// <param name="uncoreNode">The uncore node.</param>
        /// <param name="register">The register.</param>
        /// <param name="newVal">The new val.</param>
        public void WritePcuData(LNodeUncore uncoreNode, uint register, uint newVal)
        {
            try
            {
                BitData bdVal;
                RegAddress regAddress = new RegAddress("PCUDATA");
                regAddress.AddParameter(new RegParameter("addr", new BitData(32, register)));
                // Writes to the same single-parameter address as ReadPcuData, with the new value
                // packed as 32 bits.
                bdVal = new BitData(32, newVal);
                IJob pcudataJob = jobService.CreateJob("PcudataWrite");
                IBuilderRegBus builderRegBus = (IBuilderRegBus)jobService.GetBuilder(typeof(IBuilderRegBus), pcudataJob.Main);
                builderRegBus.Write(regAddress, bdVal);
                IExecutionReceipt pcudataReceipt = pcudataJob.Execute(uncoreNode);
                if (pcudataReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw pcudataReceipt.ExecutionException;
                }
                if (pcudataReceipt.Status != EExecutionStatus.Completed)
                {
                    throw new Exception("Operation PCUDATA write is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Cpuids the eax.
        /// </summary>
        /// <param name="eax">The eax.</param>
        /// <param name="ecx">The ecx.</param>
        /// <returns></returns>
        public uint CpuidEax(uint eax = 0xFFFFFFFF, uint ecx = 0xFFFFFFFF)
        {
            uint retVal;

            if (eax == 0xFFFFFFFF)
            {
                // 0xFFFFFFFF in either argument means the argument was not supplied. With no eax,
                // the library's default CPUID query runs and ecx is ignored; ReadUInt32(0, 32)
                // takes 32 bits from bit 0 of the result.
                retVal = generalCommands.Cpuid_eax(this.lnodeThread).ReadUInt32(0, 32);
            }
            else if (eax != 0xFFFFFFFF && ecx == 0xFFFFFFFF)
            {
                // eax without ecx sends ecx as 0, so CpuidEax(4) queries eax 4 with ecx 0. A
                // caller cannot ask for eax 0xFFFFFFFF itself, because that value means not
                // supplied.
                retVal = generalCommands.Cpuid_eax(this.lnodeThread, eax, 0).ReadUInt32(0, 32);
            }
            else
            {
                // Both arguments supplied are passed through unchanged.
                retVal = generalCommands.Cpuid_eax(this.lnodeThread, eax, ecx).ReadUInt32(0, 32);
            }
            return retVal;
        }

        /// <summary>
        /// Cpuids the ebx.
        /// </summary>
        /// <param name="eax">The eax.</param>
        /// <param name="ecx">The ecx.</param>
        /// <returns></returns>
        public uint CpuidEbx(uint eax = 0xFFFFFFFF, uint ecx = 0xFFFFFFFF)
        {
            uint retVal;

            if (eax == 0xFFFFFFFF)
            {
                // Same rule for omitted arguments as CpuidEax, returning the EBX output instead.
                retVal = generalCommands.Cpuid_ebx(this.lnodeThread).ReadUInt32(0, 32);
            }
            else if (eax != 0xFFFFFFFF && ecx == 0xFFFFFFFF)
            {
                retVal = generalCommands.Cpuid_ebx(this.lnodeThread, eax, 0).ReadUInt32(0, 32);
            }
            else
            {
                retVal = generalCommands.Cpuid_ebx(this.lnodeThread, eax, ecx).ReadUInt32(0, 32);
            }
            return retVal;
        }

        /// <summary>
        /// Cpuids the ecx.
        /// </summary>
        /// <param name="eax">The eax.</param>
        /// <param name="ecx">The ecx.</param>
        /// <returns></returns>
        public uint CpuidEcx(uint eax = 0xFFFFFFFF, uint ecx = 0xFFFFFFFF)
        {
            uint retVal;

            if (eax == 0xFFFFFFFF)
            {
                // Same rule for omitted arguments as CpuidEax, returning the ECX output.
                retVal = generalCommands.Cpuid_ecx(this.lnodeThread).ReadUInt32(0, 32);
            }
            else if (eax != 0xFFFFFFFF && ecx == 0xFFFFFFFF)
            {
                retVal = generalCommands.Cpuid_ecx(this.lnodeThread, eax, 0).ReadUInt32(0, 32);
            }
            else
            {
                retVal = generalCommands.Cpuid_ecx(this.lnodeThread, eax, ecx).ReadUInt32(0, 32);
            }
            return retVal;
        }

        /// <summary>
        /// Cpuids the edx.
        /// </summary>
        /// <param name="eax">The eax.</param>
        /// <param name="ecx">The ecx.</param>
        /// <returns></returns>
        public uint CpuidEdx(uint eax = 0xFFFFFFFF, uint ecx = 0xFFFFFFFF)
        {
            uint retVal;

            if (eax == 0xFFFFFFFF)
            {
                // Same rule for omitted arguments as CpuidEax, returning the EDX output.
                retVal = generalCommands.Cpuid_edx(this.lnodeThread).ReadUInt32(0, 32);
            }
            else if (eax != 0xFFFFFFFF && ecx == 0xFFFFFFFF)
            {
                retVal = generalCommands.Cpuid_edx(this.lnodeThread, eax, 0).ReadUInt32(0, 32);
            }
            else
            {
                retVal = generalCommands.Cpuid_edx(this.lnodeThread, eax, ecx).ReadUInt32(0, 32);
            }
            return retVal;
        }

        /// <summary>
        /// Reads the pci byte.
        /// </summary>
        /// <param name="bus">The bus.</param>
        /// <param name="device">The device.</param>
        /// <param name="function">The function.</param>
        /// <param name="offset">The offset.</param>
        /// <returns></returns>
        public uint ReadPciByte(byte bus, byte device, byte function, uint offset)
        {
            BitData bdRead;
            uint writeval;

            try
            {
                IJob ioJob = jobService.CreateJob("ReadPciByte");
                IBuilderMemAddr builderMemAddr = jobService.GetBuilder<IBuilderMemAddr>(ioJob.Main);

                // Splits the offset into a dword-aligned part for the configuration address and a
                // lane from 0 to 3 for the data port; offset 0x42 gives lane 2 and aligned offset
                // 0x40.
                uint offsetOffset = offset & 3;
                // Packs the standard configuration address: enable bit 31, then bus, device,
                // function and aligned offset. Bus 0, device 31, function 0 and offset 0x42 give
                // 0x80000000 + 0xF800 + 0x40 = 0x8000F840.
                writeval = (uint)(0x80000000 + (bus << 16) + (device << 11) + (function << 8) + (offset - offsetOffset));
                // The address write and the data access are queued in one job, in this order, and
                // run on the default thread.
                builderMemAddr.IOWrite(CONFIG_ADDRESS, EAccessWidth._32_bits, new BitData(32, writeval));
                // Reads 8 bits at 0xCFC plus the lane, so offset 0x42 is read from port 0xCFE.
                builderMemAddr.IORead(CONFIG_DATA + offsetOffset, EAccessWidth._8_bits);

                IExecutionReceipt ioReceipt = ioJob.Execute(lnodeThread);
                if (ioReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw ioReceipt.ExecutionException;
                }
                if (ioReceipt.Status != EExecutionStatus.Completed)
                {
                    throw new Exception("Operation ReadPciByte is not completed!");
                }

                IStateNav readNav = ioReceipt.GetData();
                // The result comes from the "io" field of the returned state data and is returned
                // as a 32-bit value.
                bdRead = (BitData)(((IStateAccess)readNav).Read("io"));
                return bdRead.ToUInt32();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads the pci word.
        /// </summary>
        /// <param name="bus">The bus.</param>
        /// <param name="device">The device.</param>
        /// <param name="function">The function.</param>
        /// <param name="offset">The offset.</param>
        /// <returns></returns>
        public uint ReadPciWord(byte bus, byte device, byte function, uint offset)
        {
            BitData bdRead;
            uint writeval;
            try
            {
                IJob ioJob = jobService.CreateJob("ReadPciWord");
                IBuilderMemAddr builderMemAddr = jobService.GetBuilder<IBuilderMemAddr>(ioJob.Main);

                // Same address packing and lane split as ReadPciByte, followed by a 16-bit read at
                // 0xCFC plus the lane.
                uint offsetOffset = offset & 3;
                writeval = (uint)(0x80000000 + (bus << 16) + (device << 11) + (function << 8) + (offset - offsetOffset));
                builderMemAddr.IOWrite(CONFIG_ADDRESS, EAccessWidth._32_bits, new BitData(32, writeval));
                builderMemAddr.IORead(CONFIG_DATA + offsetOffset, EAccessWidth._16_bits);

                IExecutionReceipt ioReceipt = ioJob.Execute(lnodeThread);
                if (ioReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw ioReceipt.ExecutionException;
                }
                if (ioReceipt.Status != EExecutionStatus.Completed)
                {
                    throw new Exception("Operation ReadPciByte is not completed!");
                }

                IStateNav readNav = ioReceipt.GetData();
                bdRead = (BitData)(((IStateAccess)readNav).Read("io"));
                return bdRead.ToUInt32();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads the pci dword.
        /// </summary>
        /// <param name="bus">The bus.</param>
        /// <param name="device">The device.</param>
        /// <param name="function">The function.</param>
        /// <param name="offset">The offset.</param>
        /// <returns></returns>
        public uint ReadPciDword(byte bus, byte device, byte function, uint offset)
        {
            BitData bdRead;
            uint writeval;
            try
            {

                IJob ioJob = jobService.CreateJob("ReadPciDword");
                IBuilderMemAddr builderMemAddr = jobService.GetBuilder<IBuilderMemAddr>(ioJob.Main);

                // Same packing as ReadPciByte with a 32-bit read at 0xCFC plus the lane; an
                // aligned offset gives lane 0 and reads the whole dword.
                uint offsetOffset = offset & 3;
                writeval = (uint)(0x80000000 + (bus << 16) + (device << 11) + (function << 8) + (offset - offsetOffset));
                builderMemAddr.IOWrite(CONFIG_ADDRESS, EAccessWidth._32_bits, new BitData(32, writeval));
                builderMemAddr.IORead(CONFIG_DATA + offsetOffset, EAccessWidth._32_bits);

                IExecutionReceipt ioReceipt = ioJob.Execute(lnodeThread);
                if (ioReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw ioReceipt.ExecutionException;
                }
                if (ioReceipt.Status != EExecutionStatus.Completed)
                {
                    throw new Exception("Operation ReadPciByte is not completed!");
                }

                IStateNav readNav = ioReceipt.GetData();
                bdRead = (BitData)(((IStateAccess)readNav).Read("io"));
                return bdRead.ToUInt32();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes the pci byte.
        /// </summary>
        /// <param name="bus">The bus.</param>
        /// <param name="device">The device.</param>
        /// <param name="function">The function.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="data">The data.</param>
        public void WritePciByte(byte bus, byte device, byte function, uint offset, uint data)
        {
            uint writeval;
            try
            {
                IJob ioJob = jobService.CreateJob("WritePciByte");
                IBuilderMemAddr builderMemAddr = jobService.GetBuilder<IBuilderMemAddr>(ioJob.Main);

                // Same address packing as ReadPciByte; only the low 8 bits of data are written, to
                // the lane port.
                uint offsetOffset = offset & 3;
                writeval = (uint)(0x80000000 + (bus << 16) + (device << 11) + (function << 8) + (offset - offsetOffset));
                builderMemAddr.IOWrite(CONFIG_ADDRESS, EAccessWidth._32_bits, new BitData(32, writeval));
                builderMemAddr.IOWrite(CONFIG_DATA + offsetOffset, EAccessWidth._8_bits, new BitData(8, data & 0xFF));

                IExecutionReceipt ioReceipt = ioJob.Execute(lnodeThread);
                if (ioReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw ioReceipt.ExecutionException;
                }
                if (ioReceipt.Status != EExecutionStatus.Completed)
                {
                    throw new Exception("Operation ReadPciByte is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes the pci word.
        /// </summary>
        /// <param name="bus">The bus.</param>
        /// <param name="device">The device.</param>
        /// <param name="function">The function.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="data">The data.</param>
        public void WritePciWord(byte bus, byte device, byte function, uint offset, uint data)
        {
            uint writeval;
            try
            {
                IJob ioJob = jobService.CreateJob("WritePciWord");
                IBuilderMemAddr builderMemAddr = jobService.GetBuilder<IBuilderMemAddr>(ioJob.Main);

                uint offsetOffset = offset & 3;
                writeval = (uint)(0x80000000 + (bus << 16) + (device << 11) + (function << 8) + (offset - offsetOffset));
                builderMemAddr.IOWrite(CONFIG_ADDRESS, EAccessWidth._32_bits, new BitData(32, writeval));
                // After the address write, the low 16 bits of data go to 0xCFC plus the lane.
                builderMemAddr.IOWrite(CONFIG_DATA + offsetOffset, EAccessWidth._16_bits, new BitData(16, data & 0xFFFF));

                IExecutionReceipt ioReceipt = ioJob.Execute(lnodeThread);
                if (ioReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw ioReceipt.ExecutionException;
                }
                if (ioReceipt.Status != EExecutionStatus.Completed)
                {
                    throw new Exception("Operation ReadPciByte is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes the pci dword.
        /// </summary>
        /// <param name="bus">The bus.</param>
        /// <param name="device">The device.</param>
        /// <param name="function">The function.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="data">The data.</param>
        public void WritePciDword(byte bus, byte device, byte function, uint offset, uint data)
        {
            uint writeval;
            try
            {
                IJob ioJob = jobService.CreateJob("WritePciDword");
                IBuilderMemAddr builderMemAddr = jobService.GetBuilder<IBuilderMemAddr>(ioJob.Main);

                uint offsetOffset = offset & 3;
                writeval = (uint)(0x80000000 + (bus << 16) + (device << 11) + (function << 8) + (offset - offsetOffset));
                builderMemAddr.IOWrite(CONFIG_ADDRESS, EAccessWidth._32_bits, new BitData(32, writeval));
                // After the address write, all 32 bits of data go to 0xCFC plus the lane.
                builderMemAddr.IOWrite(CONFIG_DATA + offsetOffset, EAccessWidth._32_bits, new BitData(32, data));

                IExecutionReceipt ioReceipt = ioJob.Execute(lnodeThread);
                if (ioReceipt.WaitCompletion(JOB_TIME_OUT) == false)
                {
                    throw ioReceipt.ExecutionException;
                }
                if (ioReceipt.Status != EExecutionStatus.Completed)
                {
                    throw new Exception("Operation ReadPciByte is not completed!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion
    }
    /** @}*/
}
