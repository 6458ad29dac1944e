/*
 * Keeps the state of a pre-import step: the string the helper looks members up by, a count, the
 * fetched users and the selected names. GetUsers fetches the members and publishes them through
 * Users, which notifies bound views.
 */
using System.Collections.Generic;
using System.Linq;

namespace AppCommon.ViewModels
{
    public class Sv2PreImportViewModel : ObservableObject
    {
        #region Fields
        private readonly IADHelper helper;

        private readonly string dn;

        private int count;

        private List<DomainUser> users = new List<DomainUser>();

        private List<string> selectedUsers = new List<string>();
        #endregion

        #region Constructor
        public Sv2PreImportViewModel(IADHelper helper, string dn, int count)
        {
            this.helper = helper;
            this.dn = dn;
            this.count = count;
        }
        #endregion

        #region Properties
        public int Count
        {
            get { return this.count; }
            set
            {
               // The constructor writes the field directly, so only later changes notify.
               if (this.count != value)
               {
                    this.count = value;
                    this.SignalPropertyChanged(nameof(this.Count));
               } 
            }
        }

        public List<DomainUser> Users
        {
            get { return this.users; }
            set
            {
                // The comparison is by reference: a new list with the same users still notifies,
                // while editing the current list in place does not.
                if (this.users != value)
                {
                    this.users = value;
                    this.SignalPropertyChanged(nameof(this.Users));
                }
            }
        }

        public List<string> SelectedUsers
        {
            // If the field was set to null, each read returns a fresh empty list that is never
            // stored.
            get { return this.selectedUsers ?? new List<string>(); }
            set
            {
                if (this.selectedUsers != value)
                {
                    this.selectedUsers = value;
                    this.SignalPropertyChanged(nameof(this.SelectedUsers));
                }
            }
        }

        public bool CancelPreImport { get; set; }
        #endregion

        #region Public Methods
        public void GetUsers()
        {
            // The helper's result is copied into a list and assigned through Users, so a change
            // notification follows.
            this.Users = this.helper.GetGroupMembers(this.dn).ToList();
        }
        #endregion
    }
}
