// Stand-in for DevExpress.Xpf.Core.DXSplashScreen and ISplashScreen (DevExpress WPF): shows a
// splash window on its own UI thread, so it keeps animating while the main thread is busy, and
// forwards Progress and Close to it.
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace DevExpress.Xpf.Core
{
    /// <summary>A window that <see cref="DXSplashScreen"/> can show, update and close.</summary>
    public interface ISplashScreen
    {
        /// <summary>Shows the progress value.</summary>
        void Progress(double value);

        /// <summary>Closes the splash screen (the window may fade out before it closes).</summary>
        void CloseSplashScreen();

        /// <summary>Switches between a determinate and an indeterminate progress display.</summary>
        void SetProgressState(bool isIndeterminate);
    }

    /// <summary>
    /// Shows one splash window at a time. The window is created and run on a separate STA thread
    /// with its own dispatcher; that thread ends when the window closes.
    /// </summary>
    public static class DXSplashScreen
    {
        private static readonly object Sync = new object();
        private static Window splashWindow;

        /// <summary>Gets whether a splash window is open (until it has actually closed).</summary>
        public static bool IsActive
        {
            get
            {
                lock (Sync)
                {
                    return splashWindow != null;
                }
            }
        }

        /// <summary>
        /// Creates a <typeparamref name="T"/> on a new UI thread and shows it. Returns once the
        /// window is shown; an exception from its constructor is thrown here.
        /// </summary>
        /// <exception cref="InvalidOperationException">A splash window is already open.</exception>
        public static void Show<T>() where T : Window, ISplashScreen, new()
        {
            lock (Sync)
            {
                if (splashWindow != null)
                {
                    throw new InvalidOperationException("A splash screen is already shown.");
                }
            }

            Exception failure = null;
            using (var shown = new ManualResetEventSlim())
            {
                var thread = new Thread(() =>
                {
                    T window;
                    try
                    {
                        window = new T();
                        window.Closed += OnSplashWindowClosed;
                        lock (Sync)
                        {
                            splashWindow = window;
                        }

                        window.Show();
                    }
                    catch (Exception e)
                    {
                        failure = e;
                        lock (Sync)
                        {
                            splashWindow = null;
                        }

                        shown.Set();
                        return;
                    }

                    shown.Set();
                    Dispatcher.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Name = "Splash screen";
                thread.Start();
                shown.Wait();
            }

            if (failure != null)
            {
                throw new InvalidOperationException("The splash screen could not be shown.", failure);
            }
        }

        /// <summary>Passes a progress value to the open splash window; does nothing without one.</summary>
        public static void Progress(double value)
        {
            InvokeOnSplash(splash => splash.Progress(value));
        }

        /// <summary>
        /// Asks the open splash window to close (<see cref="ISplashScreen.CloseSplashScreen"/>);
        /// <see cref="IsActive"/> stays true until the window has closed.
        /// </summary>
        public static void Close()
        {
            InvokeOnSplash(splash => splash.CloseSplashScreen());
        }

        private static void InvokeOnSplash(Action<ISplashScreen> action)
        {
            Window window;
            lock (Sync)
            {
                window = splashWindow;
            }

            if (window != null)
            {
                window.Dispatcher.BeginInvoke(action, (ISplashScreen)window);
            }
        }

        private static void OnSplashWindowClosed(object sender, EventArgs e)
        {
            var window = (Window)sender;
            window.Closed -= OnSplashWindowClosed;
            lock (Sync)
            {
                if (splashWindow == window)
                {
                    splashWindow = null;
                }
            }

            // Ends Dispatcher.Run on the splash thread, which then exits.
            window.Dispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
        }
    }
}
