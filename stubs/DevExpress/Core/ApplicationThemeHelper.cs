// Stand-in for DevExpress.Xpf.Core.ApplicationThemeHelper (DevExpress WPF). There is no theming
// engine here: the name is only kept, and the standard WPF look is used.
namespace DevExpress.Xpf.Core
{
    /// <summary>The application-wide theme choice.</summary>
    public static class ApplicationThemeHelper
    {
        /// <summary>
        /// Gets or sets the name of the application's theme. It is recorded only; the controls keep
        /// the standard WPF look.
        /// </summary>
        public static string ApplicationThemeName { get; set; }
    }
}
