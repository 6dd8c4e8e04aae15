/*
 * Holds the date range for a statistics view. Each navigation to it resets the range to the seven
 * days ending today and turns content display on.
 */
using System;
using Prism.Regions;

namespace SolbeTo.ViewModels
{
    public class StatisticsViewModel : BaseViewModel, INavigationAware
    {
        private DateTime _startDate;
        private DateTime _endDate;

        public DateTime StartDate
        {
            get => this._startDate;
            set => this.SetProperty(ref this._startDate, value);
        }

        public DateTime EndDate
        {
            get => this._endDate;
            set => this.SetProperty(ref this._endDate, value);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Example: if navigated to on the 10th, StartDate becomes midnight of the 3rd and
            // EndDate midnight of the 10th, because DateTime.Today carries no time of day.
            this.StartDate = DateTime.Today.AddDays(-7);
            this.EndDate = DateTime.Today;
            this.ShowContent = true;
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true lets Prism reuse the existing instance, so OnNavigatedTo runs on it
            // again and resets the range.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }
    }
}
