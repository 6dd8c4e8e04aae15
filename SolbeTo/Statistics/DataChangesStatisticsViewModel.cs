using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using SolbeTo.Properties;
using SolbeTo.Services;
using SolbeTo.ViewModels;
using SolbeTo.WebClients;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.BusinessLayer.Services;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack;

namespace SolbeTo.Statistics
{
    /// <summary>
    /// Statistics panel of the handheld data changes: uploads and changes per uploader within the
    /// statistics page's date range, as the AppServer counts them.
    /// </summary>
    public class DataChangesStatisticsViewModel : BindableBase, IStatisticsPanel<DataChangesStatisticsItem>,
        IStatisticsPanelEvents, IStatisticsPanelResources
    {
        private readonly IGlobalsService _globalsService;
        private readonly ILoggingService _loggingService;
        private string _title = Resources.DataChangesStatisticsTitle;
        private ObservableCollection<DataChangesStatisticsItem> _items = new ObservableCollection<DataChangesStatisticsItem>();
        private CancellationTokenSource _cancellation;
        private DelegateCommand<StatisticsViewModel> _refreshCommand;

        public DataChangesStatisticsViewModel(IGlobalsService globalsService, ILoggingService loggingService)
        {
            _globalsService = globalsService;
            _loggingService = loggingService;
        }

        public event EventHandler Started;
        public event EventHandler Finished;
        public event EventHandler<StatisticsErrorArgs> Error;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public ObservableCollection<DataChangesStatisticsItem> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// Takes the statistics page's view model, whose StartDate and EndDate give the range.
        /// </summary>
        public DelegateCommand<StatisticsViewModel> RefreshCommand =>
            _refreshCommand ?? (_refreshCommand = new DelegateCommand<StatisticsViewModel>(ExecuteRefreshCommand));

        private async void ExecuteRefreshCommand(StatisticsViewModel range)
        {
            if (range != null)
            {
                await LoadAsync(range.StartDate, range.EndDate);
            }
        }

        /// <summary>
        /// Raises Started, then Error if the server cannot be reached or reports one, then
        /// Finished. After Cancelled the answer is dropped and neither Error nor Finished follows.
        /// </summary>
        public async Task LoadAsync(DateTime startDate, DateTime endDate)
        {
            var cancellation = _cancellation = new CancellationTokenSource();
            Started?.Invoke(this, EventArgs.Empty);
            try
            {
                DataChangesStatisticsResponse response;
                using (var client = new PolicyServiceClient(_globalsService.WebServer.AbsoluteUri))
                {
                    ServicesProcedures.SetupProxy(client);
                    ServicesProcedures.SetupCredentials(client, _globalsService);
                    response = await client.GetAsync(new DataChangesStatistics
                    {
                        CustomerUuId = _globalsService.InstitutionGuid.ToString(),
                        Culture = CultureInfo.CurrentUICulture.Name,
                        StartDate = startDate,
                        EndDate = endDate
                    });
                }

                if (cancellation.IsCancellationRequested)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(response.Error))
                {
                    Error?.Invoke(this, new StatisticsErrorArgs(response.Error));
                    return;
                }

                // The list is refilled rather than replaced, so the grid keeps its columns and sort.
                Items.Clear();
                foreach (var item in response.Items)
                {
                    Items.Add(item);
                }
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException || ex is NetworkNotReadyException || ex is HttpRequestException)
            {
                _loggingService.Error(ex, "DataChangesStatistics failed");
                if (!cancellation.IsCancellationRequested)
                {
                    Error?.Invoke(this, new StatisticsErrorArgs(Resources.CannotConnectToWebServicesError));
                }
            }
            finally
            {
                if (!cancellation.IsCancellationRequested)
                {
                    Finished?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void Cancelled()
        {
            _cancellation?.Cancel();
        }

        /// <summary>
        /// The header text for a column named after a property of the rows; the name itself when
        /// no resource has that key.
        /// </summary>
        public string GetResource(string key)
        {
            return Resources.ResourceManager.GetString(key, Resources.Culture) ?? key;
        }
    }
}
