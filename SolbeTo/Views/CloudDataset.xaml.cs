/*
 * Code-behind for the cloud dataset grid. It passes checkbox, keyboard and context-menu actions to
 * the view model or to DataGridCopyExportHelper, and it stores the collection of the last dataset
 * the user picked in the shared globals service.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolbeTo.Internal;
using SolbeTo.Services;
using SolbeTo.ViewModels;

namespace SolbeTo.Views
{
    public partial class CloudDataset
    {
        /// <summary>
        /// UploadMapDialog reads LastSelectedCollectionId from this same service to preselect a
        /// collection.
        /// </summary>
        private readonly IGlobalsService _globalsService;

        public CloudDataset(IGlobalsService globalsService)
        {
            _globalsService = globalsService;
            InitializeComponent();
        }

        private void SelectAll_OnChecked(object sender, RoutedEventArgs e)
        {
            if (DataContext is BaseDatasetsViewModel viewModel)
            {
                // Flips the view-model flag on each Checked event instead of reading the
                // checkbox's IsChecked value.
                viewModel.IsAllItemsSelected = !viewModel.IsAllItemsSelected;
            }
        }

        private void DataGrid_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Cancels any row edit still open on the grid, and swallows any exception from the
            // cast or the cancel.
            try
            {
                ((DataGrid)sender).CancelEdit(DataGridEditingUnit.Row);
            }
            catch
            {
                // ignored
            }
        }

        private void DataGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                ((DataGrid)sender).CancelEdit(DataGridEditingUnit.Row);
            }
            catch
            {
                // ignored
            }
        }

        private void OnItemSelected(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender's DataContext must be the row's dataset. Another type or null throws,
                // and the catch then leaves the stored id unchanged.
                var ds = (ViewModels.CloudDataset)((FrameworkElement) sender).DataContext;
                _globalsService.LastSelectedCollectionId = ds.CollectionId;
            }
            catch
            {
                // ignored
            }
        }

        private void ContextMenuCopy_Click(object sender, RoutedEventArgs e)
        {
            DataGridCopyExportHelper.Copy(Grid, true);
        }

        private void ContextMenuExport_Click(object sender, RoutedEventArgs e)
        {
            DataGridCopyExportHelper.ExportToCsv(Grid, true);
        }

        private void Grid_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Each selected row is flipped on its own. If one checked and one unchecked row
                // are selected, a single Space press swaps them rather than setting both alike.
                foreach (ViewModels.CloudDataset item in Grid.SelectedItems)
                {
                    item.IsSelected = !item.IsSelected;
                }
            }
        }
    }
}
