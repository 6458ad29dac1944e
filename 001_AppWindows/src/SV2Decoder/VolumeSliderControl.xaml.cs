/*
 * Hosts a volume slider whose mute button flips the IsAudioMuted flag of the OutputViewModel bound
 * to that button.
 */
using AppCommon.ViewModels.Decoder;
using System.Windows;
using System.Windows.Controls;

namespace AppWindows.SV2Decoder
{
    /// <summary>
    /// Interaction logic for VolumeSliderControl.xaml
    /// </summary>
    public partial class VolumeSliderControl : UserControl
    {
        public VolumeSliderControl()
        {
            InitializeComponent();
        }

        private void MuteButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext, not this control's, is read, so each button acts on the
            // output it is bound to.
            OutputViewModel viewModel = ((Button)sender).DataContext as OutputViewModel;

            viewModel.IsAudioMuted = !viewModel.IsAudioMuted;
        }
    }
}
