namespace AppCommon.ViewModels
{
    /// <summary>
    /// New password entered for another user; <see cref="ApplyChanges"/> tells whether it was
    /// confirmed.
    /// </summary>
    public class Sv2UserCreateViewModel : ObservableObject
    {
        public string Password { get; set; }

        public bool ApplyChanges { get; set; }
    }
}
