using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using AppAndDevice;

namespace AppWindows
{
    /// <summary>
    /// Clipboard access that survives the clipboard being busy. Windows lets one program at a time
    /// open the clipboard; while another one (a clipboard manager, a remote desktop client) holds
    /// it, the WPF clipboard calls fail with a COMException (CLIPBRD_E_CANT_OPEN). The call is then
    /// retried a few times after a short pause; if the clipboard stays busy, the failure is logged
    /// and the text is not copied, instead of the exception ending the program.
    /// </summary>
    internal static class SafeClipboard
    {
        /// <summary>How many times the clipboard is tried in all.</summary>
        const int Attempts = 10;

        /// <summary>The pause between two tries.</summary>
        static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(50);

        static readonly LoggerExt Log = new LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Puts <paramref name="text"/> on the clipboard as text; it stays there after the program
        /// ends. Null becomes an empty string. Must be called on a UI (STA) thread.
        /// </summary>
        /// <returns>True when the text is on the clipboard, false when the clipboard stayed busy.</returns>
        public static bool SetText(string text)
        {
            text = text ?? string.Empty;

            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    Clipboard.SetDataObject(text, true);
                    return true;
                }
                catch (ExternalException ex)
                {
                    // COMException (clipboard held by another program) derives from
                    // ExternalException, as do the other failures of the native clipboard.
                    if (attempt >= Attempts)
                    {
                        Log.Warn(ex, $"The clipboard stayed busy after {Attempts} tries; the text was not copied.");
                        return false;
                    }
                }

                Thread.Sleep(RetryDelay);
            }
        }
    }
}
