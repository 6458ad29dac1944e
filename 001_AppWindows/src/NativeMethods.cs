using System;
using System.Runtime.InteropServices;
using System.Text;

namespace AppWindows
{
    /// <summary>
    /// Windows functions called by the views.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>Index of the window style in <see cref="GetWindowLong"/> and <see cref="SetWindowLong"/>.</summary>
        public const int GWL_STYLE = -16;

        /// <summary>Window style bit of the system menu, and with it the title bar's close button.</summary>
        public const int WS_SYSMENU = 0x00080000;

        /// <summary>A point in screen pixels, as GetCursorPos writes it.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Win32Point
        {
            public int X;
            public int Y;
        }

        /// <summary>The formats of <see cref="GetUserNameEx"/>.</summary>
        public enum EXTENDED_NAME_FORMAT
        {
            NameUnknown = 0,
            NameFullyQualifiedDN = 1,
            NameSamCompatible = 2,
            NameDisplay = 3,
            NameUniqueId = 6,
            NameCanonical = 7,
            NameUserPrincipal = 8,
            NameCanonicalEx = 9,
            NameServicePrincipal = 10,
            NameDnsDomain = 12
        }

        /// <summary>Reads the mouse position in screen pixels.</summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(ref Win32Point pt);

        /// <summary>Reads a value of a window, for example its style.</summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        /// <summary>Sets a value of a window and returns the previous one.</summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Writes the name of the signed-in user in the given format; nSize passes the buffer size
        /// in characters and receives the length. Returns non-zero on success.
        /// </summary>
        [DllImport("secur32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern byte GetUserNameEx(EXTENDED_NAME_FORMAT nameFormat, StringBuilder userName, ref int nSize);
    }
}
