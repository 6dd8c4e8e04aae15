/*
 * Dialog window that records the user's choice on its view model before closing: Upload sets
 * Result true and saves settings, Cancel sets it false. Clicking the checkbox label text toggles
 * RemoveAfterDays, key presses go to the help service, and the hyperlink opens a help page while
 * its hover handlers swap the cursor.
 */
using System.Windows;
using System.Windows.Input;
using SolbeTo.Services;
using SolbeTo.ViewModels;

namespace SolbeTo.Views
{
    public partial class UploadDatasetDialog : Window
    {
        public UploadDatasetDialog()
        {
            InitializeComponent();
        }

        private void Upload_Click(object sender, RoutedEventArgs e)
        {
            // With any other data context the window still closes, but no result is set and no
            // settings are saved.
            if (DataContext is UploadDatasetDialogViewModel vm)
            {
                vm.Result = true;
                vm.SaveSettings();
            }
            Close();
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is UploadDatasetDialogViewModel vm)
            {
                vm.Result = false;
            }
            Close();
        }

        private void UploadDatasetDialog_OnKeyDown(object sender, KeyEventArgs e)
        {
            HelpService.OnKeyDown(sender, e);
        }

        private void CheckboxText_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is UploadDatasetDialogViewModel vm)
            {
                vm.RemoveAfterDays = !vm.RemoveAfterDays;
            }
        }

        private void Hyperlink_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://support.vendor.example/Help/Appman/index.htm?context=905"));
        }

        private void Hyperlink_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Mouse.OverrideCursor applies to the whole application until it is reset, which the
            // leave handler does by setting the arrow.
            Mouse.OverrideCursor = Cursors.Hand;
        }

        private void Hyperlink_OnMouseLeave(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }
    }
}
