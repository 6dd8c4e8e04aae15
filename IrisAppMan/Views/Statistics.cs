/*
 * Hosts a statistics control inside this page and connects the control's view model to the page's
 * StatisticsViewModel. Started and Finished events turn the page's busy flag on and off, errors
 * appear through the page dialog service, and cancelling notifies the control's view model before
 * the page state is reset. Generated grid column headers are translated through the control's
 * resource lookup.
 */
using IrisAppMan.Services;
using IrisAppMan.Statistics;
using IrisAppMan.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IrisAppMan.Views
{
    public partial class Statistics
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly DataChangesStatisticsControl _dataChangesStatisticsControl;

        public Statistics(DataChangesStatisticsControl dataChangesStatisticsControl, IPageDialogService pageDialogService)
        {
            _dataChangesStatisticsControl = dataChangesStatisticsControl;
            _pageDialogService = pageDialogService;
            InitializeComponent();
            // The control is added to the StatisticsDetail panel in code, so InitializeComponent
            // must run first for that panel to exist.
            StatisticsDetail.Children.Add(dataChangesStatisticsControl);

            // Handlers are attached only if the control's DataContext already implements the event
            // interface at construction time; one assigned later is never wired.
            if (dataChangesStatisticsControl.DataContext is IStatisticsPanelEvents events)
            {
                events.Started += Events_Started;
                events.Finished += Events_Finished;
                events.Error += Events_Error;
            }
        }

        private void Events_Error(object sender, StatisticsErrorArgs e)
        {
            // Shows only the error message. The busy flag is left for Finished to clear.
            _pageDialogService.ShowError(e.Message);
        }

        private void Events_Finished(object sender, EventArgs e)
        {
            if (DataContext is StatisticsViewModel vm)
                vm.IsBusy = false;
        }

        private void Events_Started(object sender, EventArgs e)
        {
            if (DataContext is StatisticsViewModel vm)
                vm.IsBusy = true;
        }

        private void DataGrid_OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Uses the header's text as a key to look up a localized header; without the resource
            // interface the generated header stays unchanged.
            if (_dataChangesStatisticsControl.DataContext is IStatisticsPanelResources res)
                e.Column.Header = res.GetResource(e.Column.Header.ToString());
        }

        private void Statistics_OnCancelled(object sender, EventArgs e)
        {
            // The control's view model is told to cancel before the page's flags change.
            if (_dataChangesStatisticsControl.DataContext is IStatisticsPanelEvents events)
                events.Cancelled();

            if (DataContext is StatisticsViewModel vm)
            {
                vm.IsBusy = false;
                // Busy is cleared here directly, without waiting for a Finished event.
                vm.IsCancelled = true;
            }
        }
    }
}
