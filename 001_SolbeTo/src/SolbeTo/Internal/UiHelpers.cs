using System;
using System.Windows;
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
	}
}
