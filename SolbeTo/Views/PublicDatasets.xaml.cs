/*
 * Code-behind for a dataset grid: context-menu items copy or export the grid through a shared
 * helper, and a select-all checkbox toggles the bound view model's selection flag.
 */
namespace SolbeTo.Views
{
    using System.Windows;
    using SolbeTo.Internal;
    using SolbeTo.ViewModels;

    public partial class PublicDatasets
    {
        public PublicDatasets()
        {
            this.InitializeComponent();
        }

        private void ContextMenuCopy_Click(object sender, RoutedEventArgs e)
        {
            DataGridCopyExportHelper.Copy(Grid, true);
        }

        private void ContextMenuExport_Click(object sender, RoutedEventArgs e)
        {
            DataGridCopyExportHelper.ExportToCsv(Grid, true);
        }

        private void SelectAll_OnChecked(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is BaseDatasetsViewModel datasetsViewModel)
            {
                // Flips the flag rather than reading the checkbox state, so the two must stay in
                // step.
                datasetsViewModel.IsAllItemsSelected = !datasetsViewModel.IsAllItemsSelected;
            }
        }
    }
}
