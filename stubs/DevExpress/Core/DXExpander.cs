// Stand-in for DevExpress.Xpf.Core.DXExpander (DevExpress WPF): a plain WPF Expander
// (IsExpanded is the Expander's own property).
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    /// <summary>A collapsible region; a plain <see cref="Expander"/>.</summary>
    public class DXExpander : Expander
    {
    }
}
