/*
 * Collects a login id and password for a session, prefilled from saved encrypted settings when the
 * remember-me option is both enabled and shown. OK copies the entered values into SessionLoginId
 * and SessionPassword before closing with a true result, so callers read those properties after
 * ShowDialog returns.
 */
using SolbeTo.Internal;
using SolbeTo.Properties;
using System.Windows;
using System.Windows.Input;

namespace SolbeTo.Views
{
    public partial class PendingChangesCredentialsDialog
    {
        public PendingChangesCredentialsDialog()
        {
            InitializeComponent();
            // Prefilling requires the panel to be visible, so hiding remember-me also stops saved
            // credentials from loading even while the remember flag is set.
            stackRememberMe.Visibility = Settings.Default.ShowRememberMe ? Visibility.Visible : Visibility.Collapsed;
            if (Settings.Default.PendingChangesRememberMe && stackRememberMe.Visibility == Visibility.Visible)
            {
                LoginId.Text = SecureIt.DecryptString(Settings.Default.BatchProcessingToken1);
                Password.Password = SecureIt.DecryptString(Settings.Default.BatchProcessingToken2);
                ChkRememberMe.IsChecked = true;
            }
        }

        public string SessionLoginId { get; set; }

        public string SessionPassword { get; set; }

        public bool? RememberMe
        {
            get => ChkRememberMe.IsChecked;
            set => ChkRememberMe.IsChecked = value;
        }

        private void SettingsDialog_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Cancel_OnClick(this, null);
            }

            // Return submits the dialog the same way the OK button does, and Escape cancels it.
            if (e.Key == Key.Return)
            {
                Ok_Click(this, null);
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            SessionLoginId = LoginId.Text;
            SessionPassword = Password.Password;
            DialogResult = true;
            Close();
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void ShowPassword_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Reveals the password only while the button is held; the mouse-up handler hides the
            // plain-text copy and clears it.
            ViewPassword.Text = Password.Password;
            ViewPassword.Visibility = Visibility.Visible;
        }

        private void ShowPassword_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewPassword.Visibility = Visibility.Collapsed;
            ViewPassword.Text = string.Empty;
        }

        private void RememberMe_OnChecked(object sender, RoutedEventArgs e)
        {
            RememberMe = true;
        }

        private void RememberMe_OnUnchecked(object sender, RoutedEventArgs e)
        {
            RememberMe = false;
        }

        private void RemeberMeText_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the label toggles the box; negating a null IsChecked gives null, so an
            // indeterminate box stays unchanged.
            ChkRememberMe.IsChecked = !ChkRememberMe.IsChecked;
        }
    }
}
