// Stand-in for DevExpress.Xpf.Core.DXWindow (DevExpress WPF): the views' window base class. No
// theming; it is a plain WPF Window.
using System.Windows;

namespace DevExpress.Xpf.Core
{
    /// <summary>A window of the application; a plain <see cref="Window"/>.</summary>
    public class DXWindow : Window
    {
    }
}
