using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using SolbeTo.Internal;
using SolbeTo.Properties;
using SolbeTo.Services;
using SolbeTo.Statistics;
using SolbeTo.ViewModels;

namespace SolbeTo.Views
{
    public partial class Statistics
    {
        private readonly DataChangesStatisticsControl _dataChangesStatisticsControl;
        private readonly IPageDialogService _pageDialogService;

        public Statistics(DataChangesStatisticsControl dataChangesStatisticsControl, IPageDialogService pageDialogService)
        {
            _dataChangesStatisticsControl = dataChangesStatisticsControl;
            _pageDialogService = pageDialogService;
            InitializeComponent();

            StatisticsDetail.Children.Add(dataChangesStatisticsControl);
            Grid.DataContext = dataChangesStatisticsControl.DataContext;

            // If the panel's context does not implement IStatisticsPanelEvents, no handlers are
            // attached and IsBusy is never set to true by a run.
            if (dataChangesStatisticsControl.DataContext is IStatisticsPanelEvents events)
            {
                events.Started += Events_Started;
                events.Finished += Events_Finished;
                events.Error += Events_Error;
            }
        }

        private void Events_Error(object sender, StatisticsErrorArgs e)
        {
            _pageDialogService.ShowError(e.Message);
        }

        private void Events_Finished(object sender, EventArgs e)
        {
            if (DataContext is StatisticsViewModel viewModel)
            {
                viewModel.IsBusy = false;
            }
        }

        private void Events_Started(object sender, EventArgs e)
        {
            if (DataContext is StatisticsViewModel viewModel)
            {
                viewModel.IsBusy = true;
            }
        }

        private void DataGrid_OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (_dataChangesStatisticsControl.DataContext is IStatisticsPanelResources resources)
{
                // Header starts as the generated property name and is swapped for its resource
                // text. Grid_OnSorting depends on this when it compares headers.
                e.Column.Header = resources.GetResource(e.Column.Header.ToString());
            }
        }

        private void Statistics_OnCancelled(object sender, EventArgs e)
        {
            // The panel is told first. The view model is then marked not busy and cancelled, even
            // when no run was in progress.
            if (_dataChangesStatisticsControl.DataContext is IStatisticsPanelEvents events)
            {
                events.Cancelled();
            }

            if (DataContext is StatisticsViewModel viewModel)
            {
                viewModel.IsBusy = false;
                viewModel.IsCancelled = true;
            }
        }

        private void ContextMenuCopy_Click(object sender, RoutedEventArgs e)
        {
            DataGridCopyExportHelper.Copy(Grid, false);
        }

        private void ContextMenuExport_Click(object sender, RoutedEventArgs e)
        {
            DataGridCopyExportHelper.ExportToCsv(Grid, false);
        }

        private void Grid_OnSorting(object sender, DataGridSortingEventArgs e)
        {
            var column = e.Column;
            // The custom sorts below flip the header's direction by hand, as the grid's own sort
            // does for the other columns; a column with no direction yet starts ascending.
            var direction = column.SortDirection == ListSortDirection.Ascending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;

            var view = (ListCollectionView) CollectionViewSource.GetDefaultView(Grid.ItemsSource);
            // Headers are compared with the resource strings set in
            // DataGrid_OnAutoGeneratingColumn. Setting Handled stops the grid's default sort so
            // that the custom comparer on the view applies.
            if (column.Header.ToString() == Properties.Resources.Changes || column.Header.ToString() == Properties.Resources.Uploads)
            {
                e.Handled = true;
                column.SortDirection = direction;
                view.CustomSort = new IntComparer(column.SortMemberPath, direction);
            }

            // A column matched by neither check stays unhandled and is sorted by the grid in the
            // usual way.
            if (column.Header.ToString() == Properties.Resources.Average)
            {
                e.Handled = true;
                column.SortDirection = direction;
                view.CustomSort = new DoubleComparer(column.SortMemberPath, direction);
            }
        }
    }
}
