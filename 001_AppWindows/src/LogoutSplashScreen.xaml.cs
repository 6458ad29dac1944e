/*
 * Shows a splash window that the user can drag with the left mouse button and that, when asked to
 * close, first plays the storyboard board and closes itself only after that storyboard completes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Core;

namespace AppWindows
{
    /// <summary>
    /// Interaction logic for LogoutSplashScreen.xaml
    /// </summary>
    public partial class LogoutSplashScreen : Window, ISplashScreen
    {
        public LogoutSplashScreen()
        {
            InitializeComponent();

            board.Completed += OnAnimationCompleted;
            this.MouseDown += WindowDragMove_MouseDown;
        }

        public void Progress(double value)
        {
           
        }

        public void CloseSplashScreen()
        {
            // Starts the closing storyboard rather than closing at once; OnAnimationCompleted
            // performs the actual Close.
            board.Begin(this);
        }       

        public void SetProgressState(bool isIndeterminate)
        {
        }

        private void OnAnimationCompleted(object sender, EventArgs e)
        {
            // Removes both handlers subscribed in the constructor before the window closes.
            board.Completed -= OnAnimationCompleted;
            this.MouseDown -= WindowDragMove_MouseDown;
            Close();
        }

        private void WindowDragMove_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts a drag; other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                DragMove(); // Begins the drag action
        }
    }
}
