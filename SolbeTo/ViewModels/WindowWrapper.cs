/*
 * Exposes a WPF window's native handle, or a raw handle, through the Windows Forms IWin32Window
 * interface.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace SolbeTo.ViewModels
{
	public class WindowWrapper : System.Windows.Forms.IWin32Window
	{
		public WindowWrapper(System.IntPtr handle)
		{
			Handle = handle;
		}

		/// <summary>
		/// Handle is zero if the window's native handle is not yet created.
		/// </summary>
		public WindowWrapper(Window window) : this(new WindowInteropHelper(window).Handle)
		{

		}

		public System.IntPtr Handle { get; private set; }
	}
}
