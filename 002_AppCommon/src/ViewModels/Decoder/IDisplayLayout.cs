/*
 * Exposes a layout's HDMI output view models in an observable collection, with change
 * notification.
 */
namespace AppCommon.ViewModels.Decoder
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    public interface IDisplayLayout : INotifyPropertyChanged
    {
        ObservableCollection<OutputViewModel> HDMIOutputs { get; }


    }
}
