/*
 * Code-behind for a PIN change dialog. The view model behind DataContext does the actual change,
 * and the window only hides itself when that change succeeds. The three press-and-hold handler
 * pairs reveal a plain view of each PIN field while the mouse button is down. The text-input
 * filter rejects typed text that has no digit in it.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using SolbeTo.ViewModels;

namespace SolbeTo.Views
{
    /// <summary>
    /// Interaction logic for ChangePincodeDialog.xaml
    /// </summary>
    public partial class ChangePincodeDialog : Window
    {
        public ChangePincodeDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Press-and-hold reveal: the plain view is visible only between this PreviewMouseDown and
        /// the matching PreviewMouseUp.
        /// </summary>
        private void ShowPassword_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewPassword.Visibility = Visibility.Visible;
        }

        private void ShowPassword_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewPassword.Visibility = Visibility.Collapsed;
        }
        private void ShowRepeatPassword_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            RepeatViewPassword.Visibility = Visibility.Visible;
        }

        private void ShowRepeatPassword_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            RepeatViewPassword.Visibility = Visibility.Collapsed;
        }
        private void CurrentShowPassword_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ViewCurrentPassword.Visibility = Visibility.Visible;
        }

        private void CurrentShowPassword_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ViewCurrentPassword.Visibility = Visibility.Collapsed;
        }
        private async void Change_OnClick(object sender, RoutedEventArgs e)
        {
            // The DataContext must be a ChangePincodeDialogViewModel, or this cast throws.
            var changed=await ((ChangePincodeDialogViewModel)DataContext).ChangePincode();
            // On false the window stays open so the user can correct the input; Hide rather than
            // Close keeps the window object usable afterwards.
            if (changed)
                Hide();
        }

        private void Password_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern is unanchored, so composed text passes if it contains at least one
            // digit; text with no digit is blocked.
            if (new Regex("[0-9]+").IsMatch(e.Text) == false)
            {
                // Marking the event handled stops the text from reaching the box.
                e.Handled = true;
                return;
            }
        }
    }
}
