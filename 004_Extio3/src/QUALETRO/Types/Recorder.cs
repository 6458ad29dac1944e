using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// A recorder module: records what its encoder makes to a storage.
    /// </summary>
    [DataContract, Serializable]
    public class Recorder : Module<RecorderSettings>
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
