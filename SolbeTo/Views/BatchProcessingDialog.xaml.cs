/*
 * Lets the user turn batch processing on or off and store its login. The constructor restores the
 * saved flag and decrypts the stored login and password. OK checks the credentials with BatchLogin
 * before encrypting and saving them, or clears them when disabled. The checkbox events toggle
 * whether the fields can be edited, and Escape and Return route to Cancel and OK.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using SolbeTo.Batch;
using SolbeTo.Internal;
using SolbeTo.Properties;
using SolbeTo.ViewModels;

namespace SolbeTo.Views
{
	public partial class BatchProcessingDialog
	{
		public BatchProcessingDialog()
		{
			InitializeComponent();
			
			Enabled.IsChecked = Settings.Default.BatchProcEnabled;
			// The login fields are editable only while batch processing is enabled.
			LoginId.IsEnabled = (bool)Enabled.IsChecked;
			Password.IsEnabled = (bool)Enabled.IsChecked;

			if ((bool)Enabled.IsChecked)
			{
				// Tokens are decrypted only when enabled, because disabling saves them as empty
				// strings.
				LoginId.Text = SecureIt.DecryptString(Settings.Default.BatchProcessingToken1);
				Password.Password = SecureIt.DecryptString(Settings.Default.BatchProcessingToken2);
			}
		}



		private void Ok_Click(object sender, RoutedEventArgs e)
		{
			if (Enabled.IsChecked != null)
			{
				if ((bool) Enabled.IsChecked)
				{
					// Nothing is saved unless the test passes. On failure the error label shows
					// and the dialog stays open for another try.
					if (BatchLogin.TestCredentials(LoginId.Text, Password.Password))
					{
						Settings.Default.BatchProcEnabled = true;
						Settings.Default.BatchProcessingToken1 = SecureIt.EncryptString(LoginId.Text);
						Settings.Default.BatchProcessingToken2 = SecureIt.EncryptString(Password.Password);
						Settings.Default.Save();
					}
					else
					{
						Error.Visibility = Visibility.Visible;
						return;
					}
				}
				else
				{
					Settings.Default.BatchProcEnabled = false;
					// Disabling wipes both stored tokens, so no login remains in the settings.
					Settings.Default.BatchProcessingToken1 = string.Empty;
					Settings.Default.BatchProcessingToken2 = string.Empty;
					Settings.Default.Save();
				}
			}

			// When IsChecked is null, saving is skipped and the dialog just closes.
			Close();
		}

		private void Cancel_OnClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Enabled_OnChecked(object sender, RoutedEventArgs e)
		{
			if (Enabled.IsChecked != null)
			{
				LoginId.IsEnabled = (bool)Enabled.IsChecked;
				Password.IsEnabled = (bool)Enabled.IsChecked;
			}
			else
			{
				LoginId.IsEnabled = false;
				Password.IsEnabled = false;
			}
		}

		private void BatchProcessingDialog_OnKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
				Cancel_OnClick(this, null);
			if (e.Key == Key.Return)
				Ok_Click(this, null);
		}

		private void Enabled_OnUnchecked(object sender, RoutedEventArgs e)
		{
			// Unchecking reuses the checked handler, which reads IsChecked itself rather than
			// relying on which event fired.
			Enabled_OnChecked(sender, e);
		}
	}
}
