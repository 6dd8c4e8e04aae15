using System;
using System.Windows;
using System.Windows.Media;
using SolbeTo.ViewModels;

namespace SolbeTo.Internal
{
	public static class UiHelpers
	{
		/// <summary>
		/// Send a message to the waitpanel
		/// </summary>
		/// <param name="vm"></param>
		/// <param name="message"></param>
		public static void SendWaitMessageToUi(BaseViewModel vm, string message)
		{
			// Invoke blocks the caller until the UI thread has set the message, and needs
			// Application.Current to exist.
			Application.Current.Dispatcher.Invoke(() => vm.WaitMessage = message);
		}

		public static void RunOnUi(Action action)
		{
			Application.Current.Dispatcher.Invoke(action);
		}

		/// <summary>
		/// The first element of type T below parent in the visual tree, depth first; null when the
		/// tree holds none (or is not built yet).
		/// </summary>
		public static T FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
		{
			for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				var child = VisualTreeHelper.GetChild(parent, i);
				var found = child as T ?? child.FindVisualChild<T>();
				if (found != null)
				{
					return found;
				}
			}

			return null;
		}
	}
}
