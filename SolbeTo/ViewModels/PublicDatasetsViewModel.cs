/*
 * Backs a view that lists public datasets. On the first navigation to it, it loads every
 * collection from the collection service into an observable list and then runs the inherited
 * dataset refresh command. Any failure in either step is reported through the inherited error
 * display.
 */
using System.Threading.Tasks;
using SolbeTo.Services;
using Prism.Regions;
using SolbeTo.Controls;
using LorreLio.BusinessLayer.Services;
using TellaZo.DataLayer.Model;

namespace SolbeTo.ViewModels
{
    public class PublicDatasetsViewModel : BaseDatasetsViewModel, INavigationAware, ISearchableViewModel
    {
        /// <summary>
        /// Used only in OnNavigatedTo to fetch collections. The other services are passed on to the
        /// base class.
        /// </summary>
        private readonly ICollectionService _collectionService;

        public PublicDatasetsViewModel(IPageDialogService pageDialogService, 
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
            // A null Collections marks a first visit, so later navigations skip both the load and
            // the refresh. If GetAllCollectionsAsync throws, Collections stays null and the next
            // navigation tries again.
            if (Collections == null)
            {
                try
                {
                    var colls = await _collectionService.GetAllCollectionsAsync();
                    Collections = new System.Collections.ObjectModel.ObservableCollection<Collection>(colls);

                    // The refresh command runs on a thread-pool thread. Awaiting it lets an
                    // exception from the command reach the catch below, but by then Collections is
                    // already set, so no retry follows.
                    await Task.Run(() =>
                    {
                        RefreshDatasetsCommand.Execute();
                    });
                }
                catch (System.Exception ex)
                {
                    ShowError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returning false tells Prism not to reuse an existing instance when a navigation request
        /// targets this view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return false;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        protected override bool ManagesPublicDatasets()
        {
            return true;
        }
    }
}
