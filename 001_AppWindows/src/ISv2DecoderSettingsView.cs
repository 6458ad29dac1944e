using AppCommon.ViewModels;

namespace AppWindows
{
    /// <summary>
    /// The SV2 decoder settings view as the main window drives it.
    /// </summary>
    public interface ISv2DecoderSettingsView
    {
        /// <summary>
        /// Shows the view for the unit of <paramref name="deviceTileViewModel"/>.
        /// </summary>
        void OpenView(DeviceTileViewModel deviceTileViewModel);

        /// <summary>
        /// Hides the view and detaches it from its view model.
        /// </summary>
        void CloseView();
    }
}
