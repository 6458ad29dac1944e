using System;
using System.Runtime.Serialization;

namespace QUALETRO.Types
{
    /// <summary>
    /// Base of the settings of a pipeline module. Settings are values: two settings are equal (also
    /// with == and !=) when every data member is equal, which is how an edited module is compared
    /// with the one last read from the unit.
    /// </summary>
    [DataContract, Serializable]
    public abstract class ModuleSettings : Extio3.Types.IDeepCloneable, IEquatable<ModuleSettings>
    {
        /// <summary>
        /// Returns a copy of these settings that shares nothing with them.
        /// </summary>
        public virtual object DeepClone()
        {
            return DataContractValue.Clone(this);
        }

        /// <inheritdoc/>
        public bool Equals(ModuleSettings other)
        {
            return DataContractValue.AreEqual(this, other);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return Equals(obj as ModuleSettings);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return DataContractValue.GetHashCode(this);
        }

        public static bool operator ==(ModuleSettings first, ModuleSettings second)
        {
            return DataContractValue.AreEqual(first, second);
        }

        public static bool operator !=(ModuleSettings first, ModuleSettings second)
        {
            return !DataContractValue.AreEqual(first, second);
        }
    }
}
