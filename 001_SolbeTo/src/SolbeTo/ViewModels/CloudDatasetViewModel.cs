using System.Threading.Tasks;
using SolbeTo.Services;
using Prism.Regions;
using SolbeTo.Controls;
using LorreLio.BusinessLayer.Services;
using TellaZo.DataLayer.Model;

namespace SolbeTo.ViewModels
{
    /// <summary>
    /// View model for the private (cloud) dataset list; the collection list is loaded once, on the
    /// first navigation only.
    /// </summary>
    public class CloudDatasetViewModel : BaseDatasetsViewModel, INavigationAware, ISearchableViewModel
    {
        private readonly ICollectionService _collectionService;

        public CloudDatasetViewModel(IPageDialogService pageDialogService,
                                     IDatasetServices datasetServices,
                                     Prism.Events.IEventAggregator eventAggregator,
                                     IGlobalsService globalsService,
                                     ICollectionService collectionService,
                                     IUsersService usersService,
                                     ILoggingService loggingService,
                                     ISolrivoVersionService solrivoVersionService,
                                     ILicenseService licenseService)
            : base(pageDialogService, datasetServices, eventAggregator, globalsService,
                   usersService, loggingService, solrivoVersionService, licenseService)
        {
            _collectionService = collectionService;
        }

        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (Collections == null)
            {
                var colls = await _collectionService.GetAllCollectionsAsync();
                Collections = new System.Collections.ObjectModel.ObservableCollection<Collection>(colls);

                await Task.Run(() =>
                {
                    RefreshDatasetsCommand.Execute();
                });
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// The datasets of this page are the customer's own, not public ones.
        /// </summary>
        protected override bool ManagesPublicDatasets()
        {
            return false;
        }
    }
}
