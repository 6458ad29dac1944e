using System.Windows;
using System.Windows.Controls;

namespace Utilities.Shell.WPF.ControlsLib
{
    /// <summary>
    /// A collapsible panel whose header shows <see cref="Caption"/>.
    /// </summary>
    public class ExpanderPanel : Expander
    {
        /// <summary>Identifies <see cref="Caption"/>.</summary>
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            nameof(Caption), typeof(string), typeof(ExpanderPanel),
            new PropertyMetadata(null, (d, e) => ((ExpanderPanel)d).Header = e.NewValue));

        /// <summary>Gets or sets the text of the panel's header.</summary>
        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }
    }
}
