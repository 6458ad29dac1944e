/*
 * Hands starting and stopping to the base details view model, then also resets Uuid to an empty
 * string once monitoring has stopped.
 */
using KVMClient;

namespace AppCommon.ViewModels
{
    public class GarvevikUnknownDetailsViewModel : GarvevikDetailsViewModel
    {
        public override bool StartMonitoring(UnitSnapshot initialSnapshot)
        {
            return base.StartMonitoring(initialSnapshot);
        }

        public override void StopMonitoring()
        {
            base.StopMonitoring();

            Uuid = string.Empty;
        }
    }
}
