/*
 * Holds one IPv4 address string for binding, starting empty and raising a change notification only
 * when a different value is assigned.
 */
namespace AppCommon.ViewModels
{
    public class StreamingNetworkInterfaceViewModel: ObservableObject
    {
        private string ipv4Address = string.Empty;

        public StreamingNetworkInterfaceViewModel()
        {
        }

        public string Ipv4Address
        {
            get { return this.ipv4Address; }
            set
            {
                // String inequality compares content, so assigning the same text again raises no
                // notification.
                if (this.ipv4Address != value)
                {
                    this.ipv4Address = value;
                    SignalPropertyChanged(nameof(Ipv4Address));
                }
            }
        }
    }
}
