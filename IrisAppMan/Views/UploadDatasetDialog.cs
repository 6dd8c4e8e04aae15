/*
 * Code-behind for the upload dataset dialog. It sizes the window for public or non-public uploads,
 * and records the user's choice in the view model's Result before closing. Only the Upload path
 * saves settings. F1-style key handling goes to HelpService.
 */
using System.Windows;
using System.Windows.Input;
using IrisAppMan.Services;
using IrisAppMan.ViewModels;

namespace IrisAppMan.Views
{
    public partial class UploadDatasetDialog
    {
        public UploadDatasetDialog()
        {
            InitializeComponent();
        }

        public void Init(bool isPublic)
        {
            // Public uploads get the taller window, for example 318 instead of 238 pixels, which
            // leaves room for additional content.
            Height = isPublic ? 318 : 238;
        }

        private void Upload_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is UploadDatasetDialogViewModel vm)
            {
                vm.Result = true;
                // Settings are saved only on Upload; Cancel leaves them unchanged.
                vm.SaveSettings();
            }

            // Closes even if the DataContext is not the expected view model, in which case Result
            // is never set.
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
            if(DataContext is UploadDatasetDialogViewModel vm)
            {
                // Clicking the label text toggles the option as the checkbox would.
                vm.RemoveAfterDays = !vm.RemoveAfterDays;
            }
        }
    }
}
