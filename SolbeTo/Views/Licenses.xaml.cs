/*
 * Code-behind for the licenses view, which has an active and an inactive grid. Sorting on the
 * active grid goes through LicensesViewModel.SortItems. When the Prism event aggregator raises
 * LicenseListChangedEvent, the stored sort column and direction are applied again to the reloaded
 * list and to the matching column header.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SolbeTo.Internal;
using SolbeTo.Messages;
using SolbeTo.ViewModels;
using Prism.Events;

namespace SolbeTo.Views
{
    public partial class Licenses
    {
        public Licenses(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            eventAggregator.GetEvent<LicenseListChangedEvent>().Subscribe(LicenseListChangedEventHandler);
        }

        private void LicenseListChangedEventHandler()
        {
            // Nothing is done until the view model has a sort column.
            if (DataContext is LicensesViewModel vm && !string.IsNullOrEmpty(vm.SortColumn))
            {
                // The column is looked up by SortMemberPath, the same key the sorting handler
                // passes in. If no column matches, the view model is not asked to sort.
                var column = ActiveGrid.Columns.FirstOrDefault(c => c.SortMemberPath == vm.SortColumn);
                if (column != null)
                {
                    // Passes false as the last argument, where the header-click handler passes
                    // true. The header then shows the direction the view model returns.
                    column.SortDirection = vm.SortItems(vm.SortColumn, vm.SortDirection, false);
                }
            }
        }

        /// <summary>
        /// The view model sorts its items and keeps the column, so a reloaded list is sorted the
        /// same way; the grid's own sort is stopped.
        /// </summary>
        private void ActiveGrid_OnSorting(object sender, DataGridSortingEventArgs e)
        {
            if (DataContext is LicensesViewModel vm)
            {
                e.Column.SortDirection = vm.SortItems(e.Column.SortMemberPath, e.Column.SortDirection, true);
                e.Handled = true;
            }
        }

        private void SelectAll_OnChecked(object sender, RoutedEventArgs e)
        {
            if (DataContext is LicensesViewModel viewModel)
            {
                viewModel.IsAllItemsSelected = !viewModel.IsAllItemsSelected;
            }
        }

        private void ContextMenuCopy_Click(object sender, RoutedEventArgs e)
        {
            DataGridCopyExportHelper.Copy(ActiveGrid, true);
        }

        private void ContextMenuExport_Click(object sender, RoutedEventArgs e)
        {
            DataGridCopyExportHelper.ExportToCsv(ActiveGrid, true);
        }

        /// <summary>
        /// The inactive grid only offers copy and export here; its sorting does not go through the
        /// view model.
        /// </summary>
        private void ContextMenuCopyInactive_Click(object sender, RoutedEventArgs e)
        {
            DataGridCopyExportHelper.Copy(InactiveGrid, true);
        }

        private void ContextMenuExportInactive_Click(object sender, RoutedEventArgs e)
        {
            DataGridCopyExportHelper.ExportToCsv(InactiveGrid, true);
        }
    }
}
