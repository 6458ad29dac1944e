using System;
using System.Collections.Generic;
using QUALETRO.Types;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Base of the view models that edit one module of an encoder pipeline. The module being edited
    /// is compared with the reference module (the one last read from the unit) to decide whether the
    /// settings are dirty; a module without a reference is new and always dirty.
    /// </summary>
    public abstract class Sv2ModuleViewModelBase : ViewModelBase
    {
        private bool isSelected;
        private bool hasSiblings;
        private bool hasLocalInvalidSettings;
        private bool areLocalSettingsDirty;
        private bool areConnectionsDirty;
        private bool hasLocalWarnings;
        private DateTime currentDeviceTime;

        protected Sv2ModuleViewModelBase(IModule module, IModule referenceModule, Pipeline pipeline, DateTime currentDeviceTime)
        {
            Module = module;
            ReferenceModule = referenceModule;
            Pipeline = pipeline;
            this.currentDeviceTime = currentDeviceTime;
            areConnectionsDirty = referenceModule == null;
        }

        /// <summary>
        /// Raised once the module has been taken out of the pipeline, so the owner drops this view
        /// model from its collection.
        /// </summary>
        public event EventHandler<ModuleViewEventArgs> RemovedSelf;

        /// <summary>
        /// The module being edited; it belongs to Pipeline.
        /// </summary>
        public IModule Module { get; private set; }

        /// <summary>
        /// The same module as last read from the unit, or null for a module added here.
        /// </summary>
        public IModule ReferenceModule { get; private set; }

        /// <summary>
        /// The pipeline being edited.
        /// </summary>
        public Pipeline Pipeline { get; private set; }

        /// <summary>
        /// The unit's time at the last information update, used by the time-based validations.
        /// </summary>
        public DateTime CurrentDeviceTime
        {
            get { return currentDeviceTime; }
            protected set
            {
                if (currentDeviceTime != value)
                {
                    currentDeviceTime = value;
                    SignalPropertyChanged(nameof(CurrentDeviceTime));
                }
            }
        }

        /// <summary>
        /// Selection is signalled through the shared static notification, which the pipeline view
        /// model follows to keep exactly one selected module.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    SignalPropertyChanged(nameof(IsSelected));
                }
            }
        }

        /// <summary>
        /// True when other modules of the same kind stand next to this one under the same parent.
        /// </summary>
        public bool HasSiblings
        {
            get { return hasSiblings; }
            set
            {
                if (hasSiblings != value)
                {
                    hasSiblings = value;
                    SignalPropertyChanged(nameof(HasSiblings));
                }
            }
        }

        public bool HasLocalInvalidSettings
        {
            get { return hasLocalInvalidSettings; }
            protected set
            {
                if (hasLocalInvalidSettings != value)
                {
                    hasLocalInvalidSettings = value;
                    SignalPropertyChanged(nameof(HasLocalInvalidSettings));
                    SignalPropertyChanged(nameof(HasInvalidSettings));
                }
            }
        }

        public bool AreLocalSettingsDirty
        {
            get { return areLocalSettingsDirty; }
            protected set
            {
                if (areLocalSettingsDirty != value)
                {
                    areLocalSettingsDirty = value;
                    SignalPropertyChanged(nameof(AreLocalSettingsDirty));
                    SignalPropertyChanged(nameof(AreSettingsDirty));
                }
            }
        }

        public bool AreConnectionsDirty
        {
            get { return areConnectionsDirty; }
            protected set
            {
                if (areConnectionsDirty != value)
                {
                    areConnectionsDirty = value;
                    SignalPropertyChanged(nameof(AreConnectionsDirty));
                    SignalPropertyChanged(nameof(AreSettingsDirty));
                }
            }
        }

        public bool HasLocalWarnings
        {
            get { return hasLocalWarnings; }
            protected set
            {
                if (hasLocalWarnings != value)
                {
                    hasLocalWarnings = value;
                    SignalPropertyChanged(nameof(HasLocalWarnings));
                }
            }
        }

        /// <summary>
        /// Settings or connections of this module differ from the reference.
        /// </summary>
        public bool AreSettingsDirty
        {
            get { return areLocalSettingsDirty || areConnectionsDirty; }
        }

        public bool HasInvalidSettings
        {
            get { return hasLocalInvalidSettings; }
        }

        /// <summary>
        /// Sets HasSiblings on every module of a collection of same-kind modules.
        /// </summary>
        public static void UpdateModuleHasSiblings<T>(IEnumerable<T> modules, int count) where T : Sv2ModuleViewModelBase
        {
            foreach (T module in modules)
            {
                module.HasSiblings = count > 1;
            }
        }

        /// <summary>
        /// Takes the module out of the pipeline and tells the owner.
        /// </summary>
        public virtual void RemoveSelf()
        {
            IsSelected = false;
            Pipeline.DisconnectAndRemove(Module);
            SignalRemovedSelf();
        }

        public virtual void UpdateInformation(IPipelineInformation info, DateTime currentDeviceTime)
        {
            CurrentDeviceTime = currentDeviceTime;
        }

        /// <summary>
        /// Replaces the reference after the settings were applied or read again, then recomputes the
        /// dirty and invalid state against it.
        /// </summary>
        public void UpdateReference(IModule referenceModule)
        {
            ReferenceModule = referenceModule;
            UpdateAreSettingsDirty();
            UpdateAreConnectionsDirty();
            UpdateHasInvalidSettings();
        }

        public virtual void RefreshHasInvalidSettings()
        {
            UpdateHasInvalidSettings();
        }

        protected void SignalRemovedSelf()
        {
            RemovedSelf?.Invoke(this, new ModuleViewEventArgs(this));
        }

        /// <summary>
        /// A module that has no reference was added here, so its connections are new.
        /// </summary>
        protected virtual void UpdateAreConnectionsDirty()
        {
            AreConnectionsDirty = ReferenceModule == null;
        }

        protected abstract void UpdateHasInvalidSettings();

        protected abstract void UpdateAreSettingsDirty();
    }
}
