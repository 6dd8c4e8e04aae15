/*
 * Dialog for choosing the collection to upload to. Init fills the view model with the collections
 * and the globals service's last selected id, and each button sets the view model's Result before
 * closing.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using SolbeTo.Services;
using SolbeTo.ViewModels;
using TellaZo.DataLayer.Model;

namespace SolbeTo.Views
{
    public partial class UploadMapDialog : Window
    {
        private readonly IGlobalsService _globalsService;

        public UploadMapDialog(IGlobalsService globalsService)
        {
            _globalsService = globalsService;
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
            Upload.Focus();
            if (DataContext is UploadMapDialogViewModel vm)
            {
                // When validation fails, the window stays open and Result is not set.
                if (!vm.IsValid())
                {
                    return;
                }

                vm.Result = true;
                vm.SaveStateToSettings();
            }
            Close();
        }

        /// <summary>
        /// Must be called only after DataContext holds an UploadMapDialogViewModel; otherwise the
        /// cast or the call throws.
        /// </summary>
        public void Init(ObservableCollection<Collection> collections)
        {
            ((UploadMapDialogViewModel) DataContext).Init(collections, _globalsService.LastSelectedCollectionId);
        }

        private void UploadMapDialog_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Key.Cancel only hides the window and leaves Result untouched, unlike the Cancel
            // button, which sets it to false and closes.
            if (e.Key == Key.Cancel)
            {
                Hide();
            }
        }
    }
}
