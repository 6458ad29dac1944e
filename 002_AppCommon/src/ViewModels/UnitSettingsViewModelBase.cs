/*
 * Abstract contract for unit settings view models: activation from a unit snapshot, deactivation,
 * and apply or mode-change actions run on the UI thread.
 */
using KVMClient;

namespace AppCommon.ViewModels
{
	public abstract class UnitSettingsViewModelBase : ViewModelBase
	{
		public abstract void ActivateViewModel(UnitSnapshot initialSnapshot, IMainWindowControl windowControl, bool updateActionStates = true);
		public abstract void DeactivateViewModel();

		public abstract void ExecuteApplyOnUIThread();
		public abstract void ExecuteChangeOperationalModeOnUIThread();
		/// <summary>
		/// The change arrives typed only as object, so each subclass decides what it accepts and
		/// casts it.
		/// </summary>
		protected abstract void ExecuteChangeOnUIThread(object asyncFunc);
	}
}
