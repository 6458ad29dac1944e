/*
 * Exposes a wrapped proxy-settings object's password, user name and address as bindable
 * properties. Each setter writes straight into that object and raises a change notification only
 * when the value actually differs.
 */
namespace AppCommon.ViewModels
{
    public class WebProxyViewModel : ObservableObject
    {
        /// <summary>
        /// Held by reference from the constructor, so edits change the caller's object directly and
        /// its other holders see them without copying back.
        /// </summary>
        private Maevex2ProxyInfo proxyInfo { get; }
        public WebProxyViewModel(Maevex2ProxyInfo proxyInfo)
        {
            this.proxyInfo = proxyInfo;
        }

        public string Password
        {
            get => proxyInfo.Password;
            set
            {
                if (proxyInfo.Password == value) return;
                proxyInfo.Password = value;
                SignalPropertyChanged(nameof(Password));
            }
        }
        public string UserName
        {
            get => proxyInfo.UserName;
            set
            {
                if (proxyInfo.UserName == value) return;
                proxyInfo.UserName = value;
                SignalPropertyChanged(nameof(UserName));
            }
        }
        public string Address
        {
            get => proxyInfo.Address;
            set
            {
                if (proxyInfo.Address == value) return;
                proxyInfo.Address = value;
                SignalPropertyChanged(nameof(Address));
            }
        }
    }
}
