/*
 * Logon window whose LogonDialogViewModel, taken from DataContext, holds the entered data and does
 * the validation and logon. On load it focuses the user field, or focuses the password field and
 * tries to put the caret at the end when a user name is already filled in. OK runs local
 * validation before the asynchronous logon and closes with a true result only on success. Other
 * handlers toggle the view model's pincode and remember-me state.
 */
using SolbeTo.Internal;
using SolbeTo.Services;
using SolbeTo.ViewModels;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SolbeTo.Views
{
    public partial class LogonDialog
    {
        public LogonDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(User.Text))
            {
                User.Focus();
            }
            else
            {
                Password.Focus();
                // Starting at the password length with zero length puts the caret after the last
                // character: 4 characters give a caret at position 4 with nothing selected.
                SetSelection(Password, Password.Password.Length, 0);
            }
        }

        /// <summary>
        /// PasswordBox has no public way to place the caret, so its non-public Select method is
        /// called through reflection; if the method is missing or the call throws, the exception is
        /// swallowed and only the focus change remains.
        /// </summary>
        private static void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            try
            {
                passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(passwordBox, new object[] {start, length});
            }
            catch
            {
                // ignored
            }
        }

        private void ShowPassword_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewPassword.Visibility = Visibility.Visible;
        }

        private void ShowPassword_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewPassword.Visibility = Visibility.Hidden;
        }

        private async void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (LogonDialogViewModel) DataContext;

            viewModel.ValidateLocally();

            // An invalid form stops here without starting the logon.
            if (!viewModel.IsValid)
            {
                return;
            }

            if (await viewModel.LogonAsync())
            {
                DialogResult = true;
                Close();
            }
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            ((LogonDialogViewModel) DataContext).Cancelled = true;
        }

        private void NewPincode_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            ((LogonDialogViewModel) DataContext).NewPincodeMode = true;
        }

        private void BackToLogin_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            ((LogonDialogViewModel) DataContext).NewPincodeMode = false;
        }

        private async void NewPincode_OnClick(object sender, RoutedEventArgs e)
        {
            await ((LogonDialogViewModel) DataContext).SendNewPincode();
        }

        private void Password_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // IsMatch succeeds when the typed text contains any digit, so "7" passes while "x" is
            // blocked.
            if (!new Regex("[0-9]+").IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        private void ShoLogFile(object sender, MouseButtonEventArgs e)
        {
            Process.Start(FileHelpers.GetCompanyFolder());
        }

        /// <summary>
        /// Holds the cursor in effect before the pointer entered the log-file link; it is restored
        /// on leave, with Arrow as the fallback.
        /// </summary>
        private Cursor _previous;

        private void ShoLogFile_Enter(object sender, MouseEventArgs e)
        {
            _previous = Cursor;
            Cursor = Cursors.Hand;
        }

        private void ShoLogFile_Leave(object sender, MouseEventArgs e)
        {
            Cursor = _previous ?? Cursors.Arrow;
        }

        private void RemeberMeText_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var viewModel = (LogonDialogViewModel) DataContext;
            viewModel.RememberMe = !viewModel.RememberMe;
        }
    }
}
