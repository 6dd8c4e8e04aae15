/*
 * Code-behind for the upload map dialog. Init passes the available collections to the view model.
 * Upload runs the view model's validation and stays open on failure; otherwise it sets Result,
 * saves state to settings and closes. Cancel sets Result to false and closes.
 */
using System.Windows;
using System.Windows.Input;
using IrisAppMan.Services;
using IrisAppMan.ViewModels;
using LorreLio.DataLayer.Model;
using System.Collections.ObjectModel;

namespace IrisAppMan.Views
{
    public partial class UploadMapDialog
    {
        public UploadMapDialog()
        {
            InitializeComponent();
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is UploadMapDialogViewModel vm)
            {
                vm.Result = false;
            }

            Close();
        }

        private void Upload_Click(object sender, RoutedEventArgs e)
        {
            // Moving focus to the button first lets a field that updates its binding on lost focus
            // send its value to the view model before IsValid runs.
            Upload.Focus();
            if (DataContext is UploadMapDialogViewModel vm)
            {
                if(!vm.IsValid())
                {
                    // The dialog stays open with Result untouched, so the user can correct the
                    // input.
                    return;
                }

                vm.Result = true;
                vm.SaveStateToSettings();
            }

            Close();
        }

        public void Init(ObservableCollection<Collection> collections)
        {
            ((UploadMapDialogViewModel)DataContext).Init(collections);
        }

        private void UploadMapDialog_OnKeyDown(object sender, KeyEventArgs e)
        {
            HelpService.OnKeyDown(sender, e);
        }
    }
}
