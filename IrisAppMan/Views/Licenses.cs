/*
 * Code-behind for the licenses grid. It hands sorting to LicensesViewModel.SortItems, which
 * returns the direction the column header should show. When the license list changes, it applies
 * the stored sort column again, so the grid order and the header arrow stay in step with the view
 * model.
 */
using System.Linq;
using System.Windows.Controls;
using IrisAppMan.Messages;
using IrisAppMan.ViewModels;
using Prism.Events;
using System.Windows;

namespace IrisAppMan.Views
{
    public partial class Licenses
    {

        public Licenses(IEventAggregator eventAggregator)
        {
            InitializeComponent();
            // Subscribes once per view instance for as long as the aggregator keeps the
            // subscription.
            eventAggregator.GetEvent<LicenseListChangedEvent>().Subscribe(LicenseListChangedEventHandler);
        }

        private void LicenseListChangedEventHandler()
        {
            // No stored sort column means nothing needs reapplying.
            if (DataContext is LicensesViewModel vm && !string.IsNullOrEmpty(vm.SortColumn))
            {
                // Matches on SortMemberPath, so a column without that path is skipped silently.
                var column = ActiveGrid.Columns.FirstOrDefault(c => c.SortMemberPath == vm.SortColumn);

                if(column != null)
                {
                    // Passes false here, while the user-driven path below passes true.
                    column.SortDirection = vm.SortItems(vm.SortColumn, vm.SortDirection, false);
                }
            }
        }

        private void SelectAll_OnChecked(object sender, RoutedEventArgs e)
        {
            if (DataContext is LicensesViewModel vm)
            {
                vm.IsAllItemsSelected = !vm.IsAllItemsSelected;
            }
        }

        private void ActiveGrid_OnSorting(object sender, DataGridSortingEventArgs e)
        {
            if (DataContext is LicensesViewModel vm)
            {
                e.Column.SortDirection = vm.SortItems(e.Column.SortMemberPath, e.Column.SortDirection, true);
                // Marking the event handled stops the DataGrid's own sort, so only the view
                // model's ordering applies.
                e.Handled = true;
            }
        }
    }
}
