/*
 * Code-behind for a grid of upload records: context-menu items copy or export the grid through a
 * shared helper, or ask the view model to mark the selected item processed, and a double-click
 * flags the clicked record as selected and runs the view model's compare command.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolbeTo.Internal;
using SolbeTo.Services;
using SolbeTo.ViewModels;

namespace SolbeTo.Views
{
    public partial class PendingChanges : UserControl
    {
        public PendingChanges()
        {
            InitializeComponent();
        }

        private void ContextMenuCopy_Click(object sender, RoutedEventArgs e)
        {
            DataGridCopyExportHelper.Copy(Grid, true);
        }

        private void ContextMenuExport_Click(object sender, RoutedEventArgs e)
        {
            DataGridCopyExportHelper.ExportToCsv(Grid, true);
        }

        private void Grid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the first selected cell's item; an empty selection, a non-record item or
                // another data context throws, and the catch swallows it so the double-click does
                // nothing.
                var record = (UploadRecord)Grid.SelectedCells.First().Item;
                record.IsSelected = true;
                ((PendingChangesViewModel)DataContext).ShowCompareCommand.Execute();
            }
            catch
            {
                // ignored
            }
        }

        private void ContextMarkProcessed_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is PendingChangesViewModel vm)
            {
                vm.SetStatusOfSelectedItemToProcessed();
            }
        }
    }
}
