// Stand-in for DevExpress.Xpf.Core.DXWindow (DevExpress WPF): the views' window base class. No
// theming; it is a plain WPF Window.
using System.Windows;

namespace DevExpress.Xpf.Core
{
    /// <summary>A window of the application; a plain <see cref="Window"/>.</summary>
    public class DXWindow : Window
    {
        /// <summary>Identifies <see cref="HeaderItemTemplate"/>.</summary>
        public static readonly DependencyProperty HeaderItemTemplateProperty = DependencyProperty.Register(
            nameof(HeaderItemTemplate), typeof(DataTemplate), typeof(DXWindow), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the template of the items shown in the window's header. The plain window
        /// here draws the system title bar, which has no header items, so the template is only
        /// kept.
        /// </summary>
        public DataTemplate HeaderItemTemplate
        {
            get { return (DataTemplate)GetValue(HeaderItemTemplateProperty); }
            set { SetValue(HeaderItemTemplateProperty, value); }
        }
    }
}
