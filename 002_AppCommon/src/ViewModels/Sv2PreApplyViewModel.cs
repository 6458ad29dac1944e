using System.Collections.Generic;

namespace AppCommon.ViewModels
{
    /// <summary>
    /// Summary of the user-management changes shown before they are applied; the apply goes on
    /// only when <see cref="CancelPreApply"/> is false once the summary is closed.
    /// </summary>
    public class Sv2PreApplyViewModel : ObservableObject
    {
        public Sv2PreApplyViewModel(List<string> changes)
        {
            Changes = changes ?? new List<string>();
        }

        /// <summary>
        /// One line per change, grouped under a header line per unit.
        /// </summary>
        public List<string> Changes { get; }

        public bool CancelPreApply { get; set; }
    }
}
