// Part of the Intel DAL stand-in (stubs/IntelDAL): not Intel DAL, only the calls that ITP2commands makes.
using System;
using System.Collections.Generic;
using Intel.DAL.Common.DataTree;
using Intel.DAL.Common.IState;
using Intel.DAL.Services.TargetTopology;

namespace Intel.DAL.Services.Job
{
    /// <summary>
    /// How a job ended.
    /// </summary>
    public enum EExecutionStatus
    {
        Completed,
        Failed
    }

    /// <summary>
    /// The target signalled an error, such as an I2C device that does not acknowledge.
    /// </summary>
    public class RDPIErrorSignalReceivedException : Exception
    {
        /// <summary>Constructor</summary>
        public RDPIErrorSignalReceivedException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Makes jobs and the builders that record their operations.
    /// </summary>
    public interface IJobService
    {
        /// <summary>Makes a job.</summary>
        IJob CreateJob(string name);

        /// <summary>Gets a builder that records operations on a block.</summary>
        T GetBuilder<T>(JobBlock block);

        /// <summary>Gets a builder of that type that records operations on a block.</summary>
        object GetBuilder(Type type, JobBlock block);
    }

    /// <summary>
    /// A job: operations recorded on its Main block, run on a node.
    /// </summary>
    public interface IJob : IDisposable
    {
        /// <summary>Gets the job's block of operations.</summary>
        JobBlock Main { get; }

        /// <summary>Runs the operations in order on the node.</summary>
        IExecutionReceipt Execute(Node node);
    }

    /// <summary>
    /// What a job's run gives back.
    /// </summary>
    public interface IExecutionReceipt
    {
        /// <summary>Gets how the job ended.</summary>
        EExecutionStatus Status { get; }

        /// <summary>Gets why the job did not complete.</summary>
        Exception ExecutionException { get; }

        /// <summary>Waits for the job; true once it has run.</summary>
        bool WaitCompletion(int timeout);

        /// <summary>Gets the results.</summary>
        IStateNav GetData();

        /// <summary>Gets the results as a data tree.</summary>
        TreeNav GetDataTree();

        /// <summary>Cancels the job.</summary>
        void CancelJob();
    }

    /// <summary>
    /// The operations of a job, in order; each gives a named result or none.
    /// </summary>
    public class JobBlock
    {
        internal List<Func<Node, DataNode>> Operations = new List<Func<Node, DataNode>>();

        internal JobBlock()
        {
        }
    }

    /// <summary>
    /// A job that runs on the simulated target at once.
    /// </summary>
    internal class SimulatedJob : IJob
    {
        public JobBlock Main { get; private set; } = new JobBlock();

        public IExecutionReceipt Execute(Node node)
        {
            return new ExecutionReceipt(Main, node);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// The receipt of a job that has run.
    /// </summary>
    internal class ExecutionReceipt : IExecutionReceipt
    {
        private DataNode results = new DataNode("Results", null);

        internal ExecutionReceipt(JobBlock block, Node node)
        {
            try
            {
                foreach (Func<Node, DataNode> operation in block.Operations)
                {
                    DataNode result = operation(node);
                    if (result != null)
                    {
                        results.Add(result);
                    }
                }
                Status = EExecutionStatus.Completed;
            }
            catch (Exception e)
            {
                ExecutionException = e;
                Status = EExecutionStatus.Failed;
            }
        }

        public EExecutionStatus Status { get; private set; }

        public Exception ExecutionException { get; private set; }

        public bool WaitCompletion(int timeout)
        {
            if (ExecutionException is RDPIErrorSignalReceivedException)
            {
                throw ExecutionException;
            }
            return true;
        }

        public IStateNav GetData()
        {
            return GetDataTree();
        }

        public TreeNav GetDataTree()
        {
            return new TreeNav(results);
        }

        public void CancelJob()
        {
        }
    }
}
