/*
 * Event payload that carries one module view model, set by the constructor and read-only to other
 * classes.
 */
using System;

namespace AppCommon.ViewModels
{
    public class ModuleViewEventArgs : EventArgs
    {
        public ModuleViewEventArgs(Sv2ModuleViewModelBase moduleViewModel)
        {
            ModuleViewModel = moduleViewModel;
        }

        public Sv2ModuleViewModelBase ModuleViewModel { get; private set; }
    }
}
