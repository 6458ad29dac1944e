using System.Windows.Controls;

namespace AppWindows.SV2Decoder
{
    /// <summary>
    /// The header of one tab of the decoding view: a layout, or the decoding view model for the
    /// last tab. Its style marks the selected tab.
    /// </summary>
    public class LayoutTabHeader : ContentControl
    {
    }
}
