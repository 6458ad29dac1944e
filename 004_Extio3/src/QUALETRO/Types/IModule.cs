using System;

namespace QUALETRO.Types
{
    /// <summary>
    /// A module of a pipeline.
    /// </summary>
    public interface IModule
    {
        /// <summary>
        /// Identifies the module in its pipeline; a copy of the module keeps it.
        /// </summary>
        Guid ModuleID { get; }

        /// <summary>
        /// The port of the unit the module stands for (an input, an output), or -1 for a module
        /// without a port.
        /// </summary>
        int PortIndex { get; }
    }
}
