namespace AppCommon.ViewModels
{
    /// <summary>
    /// Name of a user to add to the user-management table, local or of a domain.
    /// </summary>
    public class Sv2AddUserViewModel : ObservableObject
    {
        private string userName = string.Empty;
        private string domainName = string.Empty;
        private bool isDomainUser;

        public string UserName
        {
            get { return userName; }
            set { SetField(ref userName, value); }
        }

        public string DomainName
        {
            get { return domainName; }
            set { SetField(ref domainName, value); }
        }

        public bool IsDomainUser
        {
            get { return isDomainUser; }
            set { SetField(ref isDomainUser, value); }
        }
    }
}
