/*
 * Shows the WPF wait cursor for the life of a using block, then restores whatever override cursor
 * was active before it on disposal.
 */
using System;
using System.Windows.Input;

namespace AppWindows.Helpers
{
    public class WaitCursor : IDisposable
    {
        readonly Cursor previousCursor;
        bool isDisposed;

        public WaitCursor()
        {
            previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat disposal is ignored, so the earlier cursor is restored only once.
            if (isDisposed)
                return;

            if (disposing)
                Mouse.OverrideCursor = previousCursor;

            isDisposed = true;
        }
    }
}
