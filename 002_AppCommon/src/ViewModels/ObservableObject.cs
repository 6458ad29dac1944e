using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Base for view models that raise change notifications both per instance and through one
    /// static event.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so it fires for a change on any instance; subscribers here are not tied to a
        /// single object's lifetime.
        /// </summary>
        public static event PropertyChangedEventHandler ObservablePropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void SignalPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            ObservablePropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
