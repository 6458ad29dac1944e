using System;
using System.Collections.Generic;

namespace QUALETRO.Types.Decoder
{
    /// <summary>
    /// The connections of a module, as its pipeline holds them.
    /// </summary>
    public static class ModuleExtensions
    {
        /// <summary>
        /// The modules that feed <paramref name="module"/>, in the order they were connected;
        /// none for a module that belongs to no pipeline.
        /// </summary>
        public static IEnumerable<IModule> Ins(this IModule module)
        {
            return (module as Module)?.InModules ?? new List<IModule>();
        }

        /// <summary>
        /// The modules <paramref name="module"/> feeds, in the order they were connected; none for
        /// a module that belongs to no pipeline.
        /// </summary>
        public static IEnumerable<IModule> Outs(this IModule module)
        {
            return (module as Module)?.OutModules ?? new List<IModule>();
        }
    }
}
