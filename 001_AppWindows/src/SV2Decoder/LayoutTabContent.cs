using System.Windows.Controls;

namespace AppWindows.SV2Decoder
{
    /// <summary>
    /// The content of one tab of the decoding view; only the selected tab's content is visible.
    /// </summary>
    public class LayoutTabContent : ContentControl
    {
    }
}
