using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Base of the modules of a pipeline. A module knows its ID and port; its connections are kept
    /// by the <see cref="Types.Pipeline"/> it belongs to, which it reaches once the pipeline has
    /// handed it out (through <see cref="Pipeline.Modules"/> or a connection). Two modules are equal
    /// when they are of the same type with the same ID, port and settings.
    /// </summary>
    [DataContract, Serializable]
    public abstract class Module : IModule, Extio3.Types.IDeepCloneable, IEquatable<Module>
    {
        [NonSerialized]
        private Pipeline pipeline;

        /// <summary>
        /// A new module gets a new ID and no port.
        /// </summary>
        protected Module()
        {
            ModuleID = Guid.NewGuid();
            PortIndex = -1;
        }

        /// <inheritdoc/>
        [DataMember]
        public Guid ModuleID { get; set; }

        /// <inheritdoc/>
        [DataMember]
        public int PortIndex { get; set; }

        /// <summary>
        /// The pipeline the module belongs to, or null for a module in no pipeline.
        /// </summary>
        internal Pipeline Pipeline
        {
            get { return pipeline; }
            set { pipeline = value; }
        }

        /// <summary>
        /// The modules that feed this one, in the order they were connected.
        /// </summary>
        internal List<IModule> InModules
        {
            get { return pipeline?.GetIns(this) ?? new List<IModule>(); }
        }

        /// <summary>
        /// The modules this one feeds, in the order they were connected.
        /// </summary>
        internal List<IModule> OutModules
        {
            get { return pipeline?.GetOuts(this) ?? new List<IModule>(); }
        }

        /// <summary>
        /// True when the module is useless without an input, so that pruning removes it.
        /// </summary>
        internal virtual bool RequiresInput
        {
            get { return false; }
        }

        /// <summary>
        /// True when the module is useless when it feeds nothing, so that pruning removes it.
        /// </summary>
        internal virtual bool RequiresOutput
        {
            get { return false; }
        }

        /// <summary>
        /// How many modules may feed this one.
        /// </summary>
        internal virtual int MaxInputs
        {
            get { return 1; }
        }

        /// <summary>
        /// Returns a copy of the module, with the same ID, that belongs to no pipeline.
        /// </summary>
        public virtual object DeepClone()
        {
            return DataContractValue.Clone(this);
        }

        /// <inheritdoc/>
        public bool Equals(Module other)
        {
            return other != null && other.ModuleID == ModuleID && DataContractValue.AreEqual(this, other);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as Module);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return ModuleID.GetHashCode();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return GetType().Name + " " + ModuleID;
        }
    }

    /// <summary>
    /// A module with settings of type <typeparamref name="TSettings"/>; a new module has default
    /// settings.
    /// </summary>
    [DataContract, Serializable]
    public abstract class Module<TSettings> : Module where TSettings : class, new()
    {
        /// <summary>
        /// A new module with default settings.
        /// </summary>
        protected Module()
        {
            Settings = new TSettings();
        }

        /// <summary>
        /// Settings of the module.
        /// </summary>
        [DataMember]
        public TSettings Settings { get; set; }
    }
}
