/*
 * Declares an observable view model whose constructor is empty and which adds no members of its
 * own.
 */
namespace AppCommon.ViewModels
{
    public class ModuleStatisticsViewModel : ObservableObject
    {
        public ModuleStatisticsViewModel()
        {

        }
    }

}
