/*
 * Code-behind for a WPF user control whose content is defined in XAML.
 */
using System.Windows.Controls;
using DevExpress.Xpf.Editors;

namespace AppWindows
{
    public partial class Sv2DateTimePanelView : UserControl
    {
        public Sv2DateTimePanelView()
        {
            // Named XAML elements exist only after this call.
            InitializeComponent();
        }
    }
}
