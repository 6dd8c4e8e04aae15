/*
 * Adapts a native window handle, passed in directly or taken from a WPF Window, to the WinForms
 * IWin32Window owner interface used by dialogs.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace IrisAppMan.ViewModels
{
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public WindowWrapper(Window window)
        {
            Handle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
        }

        public IntPtr Handle { get; }
    }
}
