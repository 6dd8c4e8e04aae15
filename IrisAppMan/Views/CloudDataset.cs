/*
 * Code-behind for the cloud dataset view. It forwards two user actions to whatever view model is
 * set as the DataContext: pressing Enter in the search box runs the search command, and the
 * select-all checkbox toggles the selection flag.
 */
using System.Windows;
using System.Windows.Input;
using IrisAppMan.ViewModels;

namespace IrisAppMan.Views
{
    public partial class CloudDataset
    {
        public CloudDataset()
        {
            InitializeComponent();
        }

        private void SearchString_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return triggers a search. CanExecute is checked first, so Enter does nothing
            // while the command is disabled.
            if (e.Key == Key.Return)
            {
                if (DataContext is CloudDatasetViewModel vm)
                {
                    if (vm.SearchCommand.CanExecute())
                    {
                        vm.SearchCommand.Execute();
                    }
                }
            }
        }

        private void SelectAll_OnChecked(object sender, RoutedEventArgs e)
        {
            // The flag is inverted rather than read from the checkbox.
            if (DataContext is BaseDatasetsViewModel vm)
            {
                vm.IsAllItemsSelected = !vm.IsAllItemsSelected;
            }
        }
    }
}
