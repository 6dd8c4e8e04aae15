/*
 * Exposes a WPF window's native handle as a Windows Forms IWin32Window, captured once at
 * construction.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace SolbeTo.Win32
{
    public class Wpf32Window : System.Windows.Forms.IWin32Window
    {
        public IntPtr Handle { get; }

        public Wpf32Window(Window wpfWindow)
        {
            Handle = new WindowInteropHelper(wpfWindow).Handle;
        }
    }
}
