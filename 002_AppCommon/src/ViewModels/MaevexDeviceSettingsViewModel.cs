using System.Threading.Tasks;
using KVMClient;
using Maevex.Types;

namespace AppCommon.ViewModels
{
    public abstract class MaevexDeviceSettingsViewModel : UnitSettingsViewModelBase
    {
        public virtual void ActivateViewModel(UnitSnapshot initialSnapshot, IMainWindowControl windowControl, bool updateActionStates = true) { }
    }
}
