using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A streamer module of a pipeline, with the settings of its protocol: sends what its encoder
    /// makes to the network.
    /// </summary>
    [DataContract, Serializable]
    public class Streamer<T> : Module<T> where T : StreamerSettings, new()
    {
        /// <summary>
        /// The module that feeds this one, or null.
        /// </summary>
        public IModule In
        {
            get { return InModules.Count > 0 ? InModules[0] : null; }
        }

        internal override bool RequiresInput
        {
            get { return true; }
        }
    }
}
