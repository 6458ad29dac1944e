using System;

namespace QUALETRO.Types
{
    /// <summary>
    /// Information a unit gives about its pipeline: the state of its inputs and outputs.
    /// </summary>
    public interface IPipelineInformation
    {
        /// <summary>
        /// Number of video inputs of the unit.
        /// </summary>
        int InputCount { get; }

        /// <summary>
        /// State of the inputs, by input index.
        /// </summary>
        InputInformation[] InputsInformation { get; }

        /// <summary>
        /// State of the audio outputs.
        /// </summary>
        OutputInformation[] OutputsInformation { get; }
    }
}
