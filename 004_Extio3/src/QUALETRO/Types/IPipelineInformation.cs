using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Information a unit gives about its pipeline.
    /// </summary>
    public interface IPipelineInformation
    {
    }
}
