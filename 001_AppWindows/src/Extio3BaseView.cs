/*
 * Gives Extio 3 settings controls a shared base that finds the settings view model from a data
 * context and tracks whether the control sits inside a multi-unit settings view. Each time the
 * control becomes visible, it walks up the visual tree to the nearest Extio3SettingsView and
 * copies that view's IsMultiUnit into IsMultiUnitView. When the control is hidden, or has no such
 * ancestor, the flag is false.
 */
using AppAndDevice;
using AppCommon.ViewModels;
using NLog;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace AppWindows
{
    /// <summary>
    /// Base class for Extio 3 device settings:
    ///  - TxSettingsView
    ///  - RxSettingsView
    /// </summary>
    public class Extio3BaseView : UserControl
    {
        private static readonly LoggerExt Log = new LoggerExt(
            LogManager.GetCurrentClassLogger(), SourceFileLocationHelper.GetSourceFilePath());

        // Holds whether we are in single device view or not
        public static readonly DependencyProperty IsMultiUnitViewProperty = DependencyProperty.Register(
                "IsMultiUnitView",
                typeof(bool),
                typeof(Extio3BaseView));

        public bool IsMultiUnitView
        {
            get { return (bool)GetValue(IsMultiUnitViewProperty); }
            set { SetValue(IsMultiUnitViewProperty, value); }
        }

        public Extio3BaseView()
        {
            IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// Uses the passed object, or the control's own DataContext when none is given. It returns
        /// the object only if it is a multi-unit, Rx or Tx settings view model; any other type, or
        /// null, gives null.
        /// </summary>
        protected Extio3SettingsViewModelBase GetViewModel(object dataContext = null)
        {
            var vm = dataContext ?? DataContext;

            if (vm is MultiExtio3SettingsViewModel viewModel)
                return viewModel;

            if (vm is RxSettingsViewModel rxViewModel)
                return rxViewModel;

            if (vm is TxSettingsViewModel txViewModel)
                return txViewModel;

            return null;
        }

        /// <summary>
        /// Checks the source itself first and then its visual parents, so a control that is itself
        /// an Extio3SettingsView is returned. Reaching the root without a match returns null.
        /// </summary>
        protected Extio3SettingsView FindExtio3SettingsParentView(DependencyObject source)
        {
            while (source != null && !(source is Extio3SettingsView))
            {
                source = VisualTreeHelper.GetParent(source);
            }

            return source as Extio3SettingsView;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            bool isVisible = (bool)e.NewValue;

            if (isVisible)
            {
                // With multiple units, we need to know whether we're showing Simple or Detailed view
                Extio3SettingsView parentView = FindExtio3SettingsParentView(this);
                if (parentView != null)
                    IsMultiUnitView = parentView.IsMultiUnit;
                else
                    IsMultiUnitView = false;
            }
            else
                IsMultiUnitView = false;
        }
    }
}
