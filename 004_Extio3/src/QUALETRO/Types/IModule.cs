using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A module of a pipeline.
    /// </summary>
    public interface IModule
    {
    }
}
