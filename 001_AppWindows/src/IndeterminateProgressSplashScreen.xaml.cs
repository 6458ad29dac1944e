/*
 * Splash window for DevExpress's ISplashScreen contract: progress calls go straight to the
 * progress bar. Closing plays the board storyboard, and the window closes only when that animation
 * completes. A left-button drag moves the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DevExpress.Xpf.Core;

namespace AppWindows
{
    public partial class IndeterminateProgressSplashScreen : Window, ISplashScreen
    {
        public IndeterminateProgressSplashScreen()
        {
            InitializeComponent();
            board.Completed += OnAnimationCompleted;
            this.MouseDown += WindowDragMove_MouseDown;
        }

        #region ISplashScreen Members

        public void Progress(double value)
        {
            progressBar.Value = value;
        }

        public void CloseSplashScreen()
        {
            // Starts the closing animation; OnAnimationCompleted performs the actual Close.
            board.Begin(this);
        }

        public void SetProgressState(bool isIndeterminate)
        {
            progressBar.IsIndeterminate = isIndeterminate;
        }

        #endregion

        void OnAnimationCompleted(object sender, EventArgs e)
        {
            board.Completed -= OnAnimationCompleted;
            this.MouseDown -= WindowDragMove_MouseDown;   
            Close();
        }

        private void WindowDragMove_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down, so other buttons are ignored.
            if(e.ChangedButton == MouseButton.Left)
                DragMove();
        }
    }
}
