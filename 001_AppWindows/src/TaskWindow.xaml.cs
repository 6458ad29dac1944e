/*
 * Shows a task-dialog window with one to four command buttons, described by a TaskWindowOptions
 * object, and records which button ended it. The options become the DataContext. The Loaded
 * handler copies each button's ID into Command1ID to Command4ID and hides unused buttons. Each
 * click handler stores its ID in SelectedButtonID before closing. If the window closes without a
 * click, the Closing handler falls back to the ID of the first button marked IsCancel.
 */
using System.Windows;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for TaskWindow.xaml
    /// </summary>
    public partial class TaskWindow : DevExpress.Xpf.Core.DXWindow
    {
        public TaskWindowCommonButtonID Command1ID { get; set; }
        public TaskWindowCommonButtonID Command2ID { get; set; }
        public TaskWindowCommonButtonID Command3ID { get; set; }
        public TaskWindowCommonButtonID Command4ID { get; set; }

        /// <summary>
        /// Starts as None; the caller reads it after ShowDialog returns.
        /// </summary>
        public TaskWindowCommonButtonID SelectedButtonID { get; private set; }

        public TaskWindow(TaskWindowOptions configOptions)
        {
            SelectedButtonID = TaskWindowCommonButtonID.None;

            // Set before InitializeComponent so that bindings created while the XAML loads already
            // resolve against the options.
            DataContext = configOptions;
            InitializeComponent();
            Owner = configOptions.Owner;

            Loaded += TaskWindow_Loaded;
            Closing += TaskWindow_Closing;
        }

        void TaskWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var contextData = DataContext as TaskWindowOptions;
            // CommandButtons must hold at least one entry; a null or empty array throws here.
            Command1ID = contextData.CommandButtons[0].ID;
            Command2ID = contextData.CommandButtons.Length >= 2 ? contextData.CommandButtons[1].ID : TaskWindowCommonButtonID.None;
            Command3ID = contextData.CommandButtons.Length >= 3 ? contextData.CommandButtons[2].ID : TaskWindowCommonButtonID.None;
            // Only an array of exactly four entries fills the fourth slot. With five or more
            // entries, Command4ID stays None and button 4 is hidden.
            Command4ID = contextData.CommandButtons.Length == 4 ? contextData.CommandButtons[3].ID : TaskWindowCommonButtonID.None;

            // Button 1 stays visible in every case; with two entries, buttons 3 and 4 collapse.
            CommandButton4.Visibility = contextData.CommandButtons.Length == 4 ? Visibility.Visible : Visibility.Collapsed;
            CommandButton3.Visibility = contextData.CommandButtons.Length >= 3 ? Visibility.Visible : Visibility.Collapsed;
            CommandButton2.Visibility = contextData.CommandButtons.Length >= 2 ? Visibility.Visible : Visibility.Collapsed;

            // Focus goes to the first button, checked in order 1 to 4, whose IsDefault is set.
            if (CommandButton1.IsDefault)
            {
                CommandButton1.Focus();
            }
            else if (CommandButton2.IsDefault)
            {
                CommandButton2.Focus();
            }
            else if (CommandButton3.IsDefault)
            {
                CommandButton3.Focus();
            }
            else if (CommandButton4.IsDefault)
            {
                CommandButton4.Focus();
            }
        }

        void TaskWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // None here means no click handler ran, for example when the window was closed from
            // its title bar.
            if (this.SelectedButtonID == TaskWindowCommonButtonID.None)
            {
                // Example: with two buttons where only button 2 has IsCancel, closing the window
                // returns Command2ID. With no cancel button, the result stays None.
                if (CommandButton1.IsCancel)
                {
                    this.SelectedButtonID = Command1ID;
                }
                else if (CommandButton2.IsCancel)
                {
                    this.SelectedButtonID = Command2ID;
                }
                else if (CommandButton3.IsCancel)
                {
                    this.SelectedButtonID = Command3ID;
                }
                else if (CommandButton4.IsCancel)
                {
                    this.SelectedButtonID = Command4ID;
                }
            }
        }

        private void ButtonCommand1_Click(object sender, RoutedEventArgs e)
        {
            // The ID is set before Close so the Closing handler sees a value other than None and
            // keeps the clicked button's ID.
            SelectedButtonID = Command1ID;
            Close();
        }

        private void ButtonCommand2_Click(object sender, RoutedEventArgs e)
        {
            SelectedButtonID = Command2ID;
            Close();
        }

        private void ButtonCommand3_Click(object sender, RoutedEventArgs e)
        {
            SelectedButtonID = Command3ID;
            Close();
        }

        private void ButtonCommand4_Click(object sender, RoutedEventArgs e)
        {
            SelectedButtonID = Command4ID;
            Close();
        }
    }
}
