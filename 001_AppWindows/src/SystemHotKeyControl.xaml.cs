/*
 * A hotkey-editing control with a bindable label, and a reset button that clears both the bound
 * view model's key combination and the hotkey box on screen.
 */
using AppCommon.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for SystemHotKeyControl.xaml
    /// </summary>
    public partial class SystemHotKeyControl : UserControl
    {
        #region DependencyProperty
        private static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register("LabelText", typeof(string), typeof(SystemHotKeyControl), new PropertyMetadata(string.Empty));
        #endregion

        #region CLR Properties
        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }
        #endregion

        #region Ctors
        public SystemHotKeyControl()
        {
            InitializeComponent();
        }
        #endregion



        #region Events handler
        private void InvokeKeysResetButton_Click(object sender, RoutedEventArgs e)
        {
            // The view model comes from the DataContext of the element that raised the click, not
            // from this control's own DataContext.
            var viewModel = (e?.OriginalSource as FrameworkElement)?.DataContext as SystemHotKeyViewModel;
            if (viewModel != null)
            {
                viewModel.InvokeKeyCombination = null;
            }

            // The on-screen box is reset to Hotkey.None even when no view model was found.
            HotkeyBox.SetHotkey(this.hotkeyBox, Hotkey.None);
        }
        #endregion
    }
}
