/*
 * A static gate around DXSplashScreen: Show opens at most one splash, and Close and Progress act
 * only on a splash this class opened.
 */
using DevExpress.Xpf.Core;
using System.Windows;

namespace AppWindows
{
    class SplashScreenControl
    {
        /// <summary>
        /// This flag tracks only splashes shown through this class. A splash opened elsewhere
        /// blocks Show through IsActive, but Close leaves that splash alone.
        /// </summary>
        static bool isVisible;

        public static void Show<T>() where T : Window, ISplashScreen, new()
        {
            if (isVisible | DXSplashScreen.IsActive)
                return;

            DXSplashScreen.Show<T>();
            isVisible = true;
        }

        public static void Close()
        {
            if (!isVisible)
                return;

            DXSplashScreen.Close();
            isVisible = false;
        }

        public static void Progress(double value)
        {
            if(isVisible)
                DXSplashScreen.Progress(value);
        }
    }
}
