/*
 * Reuses the public dataset list for the customer's own cloud datasets. It passes every service to
 * the base class unchanged and only answers false to ManagesPublicDatasets.
 */
using SolbeTo.Services;
using LorreLio.BusinessLayer.Services;

namespace SolbeTo.ViewModels
{
    /// <summary>
    /// View model for the private (cloud) dataset list: the public list's page, for the customer's
    /// own datasets.
    /// </summary>
    public class CloudDatasetViewModel : PublicDatasetsViewModel
    {
        /// <summary>
        /// The services go to the base constructor in the same order; nothing is stored here.
        /// </summary>
        public CloudDatasetViewModel(IPageDialogService pageDialogService,
                                     IDatasetServices datasetServices,
                                     Prism.Events.IEventAggregator eventAggregator,
                                     IGlobalsService globalsService,
                                     ICollectionService collectionService,
                                     IUsersService usersService,
                                     ILoggingService loggingService,
                                     ISolrivoVersionService solrivoVersionService,
                                     ILicenseService licenseService)
            : base(pageDialogService, datasetServices, eventAggregator, globalsService, collectionService,
                   usersService, loggingService, solrivoVersionService, licenseService)
        {
        }

        protected override bool ManagesPublicDatasets()
        {
            // This override is the only behaviour this class changes from PublicDatasetsViewModel.
            return false;
        }
    }
}
