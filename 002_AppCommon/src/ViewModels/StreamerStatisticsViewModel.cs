/*
 * Declares a statistics view model that adds no members to its base class.
 */
namespace AppCommon.ViewModels
{
    public class StreamerStatisticsViewModel : ModuleStatisticsViewModel
    {
        public StreamerStatisticsViewModel()
        {
        }
    }    
}
