/*
 * Declares the User32 calls that walk a window's child windows and find the thread and process
 * that own a window.
 */
using System;
using System.Runtime.InteropServices;

namespace IxdeRo_TELE_Setup
{
    /// <summary>
    /// Window enumeration through User32.
    /// </summary>
    public class WindowsInterop
    {
        /// <summary>
        /// The callback returns true to go on enumerating and false to stop.
        /// </summary>
        public delegate bool Win32Callback(IntPtr hwnd, IntPtr lParam);

        public class User32
        {
            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool EnumChildWindows(IntPtr parentHandle, Win32Callback callback, IntPtr lParam);

            [DllImport("user32.dll")]
            public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
        }
    }
}
