// Part of the Intel DAL stand-in (stubs/IntelDAL): not Intel DAL, only the calls that ITP2commands makes.
using System;
using System.IO;

namespace Intel.DAL.MasterFrame
{
    /// <summary>
    /// The entry to DAL: builds a new simulated target from the target configuration and serves its services.
    /// </summary>
    public class MasterFrame
    {
        #region Members
        private SimulatedTarget target;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor: reads the file named by DAL_TARGET_CONFIG, else DefaultTarget.cfg beside this assembly.
        /// </summary>
        public MasterFrame()
        {
            string configurationPath = Environment.GetEnvironmentVariable("DAL_TARGET_CONFIG");
            if (string.IsNullOrEmpty(configurationPath))
            {
                configurationPath = Path.Combine(Path.GetDirectoryName(typeof(MasterFrame).Assembly.Location), "DefaultTarget.cfg");
            }
            target = new SimulatedTarget(configurationPath);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets a service of the target.
        /// </summary>
        public T GetService<T>()
        {
            return (T)(object)target;
        }
        #endregion
    }
}
