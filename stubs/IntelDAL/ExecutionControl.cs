// Part of the Intel DAL stand-in (stubs/IntelDAL): not Intel DAL, only the calls that ITP2commands makes.
namespace Intel.DAL.Services.ExecutionControl
{
    /// <summary>
    /// A thread's execution state.
    /// </summary>
    public enum EExecutionState
    {
        Running,
        Halted
    }

    /// <summary>
    /// A thread's run control.
    /// </summary>
    public interface IServiceExecutionControl
    {
        /// <summary>Gets the execution state.</summary>
        EExecutionState ExecutionState { get; }
    }
}
