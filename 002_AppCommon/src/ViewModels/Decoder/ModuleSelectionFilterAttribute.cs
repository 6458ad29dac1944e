namespace AppCommon.ViewModels.Decoder
{
    using System;

    /// <summary>
    /// Marks a module property with the module types that are not offered when a module is chosen
    /// for it (for example, media files of the internal memory for a panel's video stream).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class ModuleSelectionFilterAttribute : Attribute
    {
        public ModuleSelectionFilterAttribute(params Type[] excludedModuleTypes)
        {
            ExcludedModuleTypes = excludedModuleTypes ?? new Type[0];
        }

        public Type[] ExcludedModuleTypes { get; private set; }
    }
}
