/*
 * Turns the choices made in the date, time and NTP settings panel into values on a date-time view
 * model, and shows a help popup for the time zone option. Every radio-button handler first looks
 * up the enclosing settings view. In multi-unit mode it writes to the view model of the unit that
 * is active at that moment; otherwise it writes to this view's own view model. Date, time and NTP
 * choices all share one operation property, while the time zone choice is a separate flag. The
 * date editor handler replaces a cleared value with the current time.
 */
namespace AppWindows
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using AppCommon;
    using AppCommon.Util;
    using AppCommon.ViewModels;
    using AppAndDevice;
    using Extio3;
    using Extio3.Types;
    using DevExpress.Xpf.Editors;
    using NLog;

    /// <summary>
    /// This class provides UI bind-up for date-time & NTP features for extio3
    /// </summary>
    public partial class DateTimeSettingsView : Extio3BaseView
    {
        /// <summary>
        /// Static, so one logger serves every instance of this view.
        /// </summary>
        private static readonly LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Constructor.
        /// </summary>
        public DateTimeSettingsView()
        {
            // Loads the XAML-declared controls and attaches the Click handlers below, so it must
            // run before any control or handler is used.
            this.InitializeComponent();
        }


        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Called when Button KeepCurrent is Clicked
        /// </summary>
        /// <param name="sender">Button KeepCurrent</param>
        /// <param name="e"></param>
        private void RadioKeepCurrent_Click(object sender, RoutedEventArgs e)
        {
            // A null result is handled below by falling back to this view's own view model, just
            // like a parent that is not in multi-unit mode.
            Extio3SettingsView parentView = FindExtio3SettingsParentView(this);

            // In multi-unit mode the change is applied only to the currently active unit's view
            // model, not to every unit and not to this view's own DataContext.
            if (parentView != null && parentView.IsMultiUnit)
            {
                // The multi-unit branch expects the parent's DataContext to be a
                // MultiExtio3SettingsViewModel; the next line uses the cast result without a null
                // check.
                var multiExtio3SettingsViewModel = parentView.DataContext as MultiExtio3SettingsViewModel;

                // The same lookup and branch pattern repeats in each radio handler below, with
                // only the assigned value changing.
                multiExtio3SettingsViewModel.ActiveViewModel.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.KeepCurrent;
            }
            else
            {
                // The single-unit branch uses the returned view model directly, so it requires a
                // view model that exposes a DateTimeViewModel.
                var viewModel = this.GetViewModel();

                viewModel.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.KeepCurrent;
            }
        }

        /// <summary>
        /// Called when Button System is Clicked
        /// </summary>
        /// <param name="sender">Button System</param>
        /// <param name="e"></param>
        private void RadioSystem_Click(object sender, RoutedEventArgs e)
        {
            Extio3SettingsView parentView = FindExtio3SettingsParentView(this);

            if (parentView != null && parentView.IsMultiUnit)
            {
                var multiExtio3SettingsViewModel = parentView.DataContext as MultiExtio3SettingsViewModel;

                multiExtio3SettingsViewModel.ActiveViewModel.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.System;

            }
            else
            {
                var viewModel = this.GetViewModel();

                viewModel.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.System;
            }
        }

        /// <summary>
        /// Called when Button SpecificTime is Clicked.
        /// </summary>
        /// <param name="sender">Button SpecificTime.</param>
        /// <param name="e"></param>
        private void RadioSpecificTime_Click(object sender, RoutedEventArgs e)
        {
            Extio3SettingsView parentView = FindExtio3SettingsParentView(this);

            if (parentView != null && parentView.IsMultiUnit)
            {
                var multiExtio3SettingsViewModel = parentView.DataContext as MultiExtio3SettingsViewModel;

                // UserDefined is stored in the same property as KeepCurrent and System, so
                // whichever of the three radios was clicked last decides the operation.
                multiExtio3SettingsViewModel.ActiveViewModel.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.UserDefined;

            }
            else
            {
                var viewModel = this.GetViewModel();

                viewModel.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.UserDefined;
            }
        }

        /// <summary>
        /// Called when RadioButton NTP Enable is Clicked.
        /// </summary>
        /// <param name="sender">RadioButton NTP Enable.</param>
        /// <param name="e"></param>
        private void RadioNtpEnable_Click(object sender, RoutedEventArgs e)
        {
            Extio3SettingsView parentView = FindExtio3SettingsParentView(this);

            if (parentView != null && parentView.IsMultiUnit)
            {
                var multiExtio3SettingsViewModel = parentView.DataContext as MultiExtio3SettingsViewModel;

                // Enabling or disabling NTP writes the same DateTimeOperation property as the
                // clock options. Clicking an NTP radio therefore replaces any earlier KeepCurrent,
                // System or UserDefined choice, and the reverse is also true.
                multiExtio3SettingsViewModel.ActiveViewModel.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.EnableNetworkTimeProtocolServer;
            }
            else
            {
                var viewModel = this.GetViewModel();

                viewModel.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.EnableNetworkTimeProtocolServer;
            }
        }

        /// <summary>
        /// Called when RadioButton NTP Disable is Clicked.
        /// </summary>
        /// <param name="sender">RadioButton NTP Disable.</param>
        /// <param name="e"></param>
        private void RadioNtpDisable_Click(object sender, RoutedEventArgs e)
        {
            Extio3SettingsView parentView = FindExtio3SettingsParentView(this);

            if (parentView != null && parentView.IsMultiUnit)
            {
                var multiExtio3SettingsViewModel = parentView.DataContext as MultiExtio3SettingsViewModel;

                multiExtio3SettingsViewModel.ActiveViewModel.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.DisableNetworkTimeProtocolServer;
            }
            else
            {
                var viewModel = this.GetViewModel();

                viewModel.DateTimeViewModel.DateTimeOperation = TimeAdjustOperation.DisableNetworkTimeProtocolServer;
            }
        }

        /// <summary>
        /// Called when TimeZone Operation is Changed.
        /// </summary>
        /// <param name="sender">RadioButton TimeZone Change.</param>
        /// <param name="e"></param>
        private void RadioChangeTimeZone_Click(object sender, RoutedEventArgs e)
        {
            Extio3SettingsView parentView = FindExtio3SettingsParentView(this);

            if (parentView != null && parentView.IsMultiUnit)
            {
                var multiExtio3SettingsViewModel = parentView.DataContext as MultiExtio3SettingsViewModel;

                // TimeZoneOperation is a separate boolean: the change-time-zone radio sets it to
                // true and the current-time-zone radio sets it to false. It is independent of
                // DateTimeOperation, so a time zone choice and a date, time or NTP choice can be
                // held together.
                multiExtio3SettingsViewModel.ActiveViewModel.DateTimeViewModel.TimeZoneOperation = true;
            }
            else
            {
                var viewModel = this.GetViewModel();

                viewModel.DateTimeViewModel.TimeZoneOperation = true;
            }
        }

        /// <summary>
        /// Called when TimeZone Operation is not Changed.
        /// </summary>
        /// <param name="sender">RadioButton TimeZone is not changed.</param>
        /// <param name="e"></param>
        private void RadioCurrentTimeZone_Click(object sender, RoutedEventArgs e)
        {
            Extio3SettingsView parentView = FindExtio3SettingsParentView(this);

            if (parentView != null && parentView.IsMultiUnit)
            {
                var multiExtio3SettingsViewModel = parentView.DataContext as MultiExtio3SettingsViewModel;

                multiExtio3SettingsViewModel.ActiveViewModel.DateTimeViewModel.TimeZoneOperation = false;
            }
            else
            {
                var viewModel = this.GetViewModel();

                viewModel.DateTimeViewModel.TimeZoneOperation = false;
            }
        }

        /// <summary>
        /// Called when TimeZoneQuestionMark Button is clicked.
        /// </summary>
        /// <param name="sender">TimeZoneQuestionMark button.</param>
        /// <param name="e"></param>
        private void TimeZoneQuestionMarkButton_Click(object sender, RoutedEventArgs e)
        {
            // The title, main text and details are looked up by resource key each time the button
            // is clicked.
            string title = StringProvider.LoadString("TimeZone_HelperPopupTitle");
            string mainText = StringProvider.LoadString("TimeZone_HelperPopupDescription");
            string detailsText = StringProvider.LoadString("TimeZone_HelperPopupDetails");

            // The popup is owned by the application's main window, and the fourth argument is
            // passed as null.
            UIHelper.ShowMessage(title, mainText, detailsText, null, Application.Current.MainWindow);
        }

        /// <summary>
        /// Called when DateTimeEdit changed event is triggered.
        /// </summary>
        /// <param name="sender">Called when DateTimeEdit changed event is triggered.</param>
        /// <param name="e"></param>
        private void DateEdit_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // When the user clears the date editor, the value is reset to the current local time,
            // so the bound date never stays empty. If setting EditValue raises this event again,
            // the new value is not null, so the handler makes no further change and cannot loop.
            if (e.NewValue == null)
            {
                (sender as DateEdit).EditValue = DateTime.Now;
            }
        }
    }
}
