/*
 * Backs a WPF screen that lists cloud datasets per collection and lets the user build, upload,
 * export, delete, annotate and group them. A refresh merges the cloud listing with the local
 * Collections into the unfiltered _allDatasets list, and FilterList projects that list into the
 * bound Datasets collection through SearchString. Every action reads the IsSelected flags on
 * Datasets, and the upload path builds a temporary database file, sends it with progress reported
 * through Progress_ProgressChanged, deletes it and then refreshes. Named selections of collection
 * ids are kept in GroupSelections, serialized to application settings, and reapplied to Datasets
 * when SelectionItem is set. Subclasses choose, through ManagesPublicDatasets, whether the screen
 * works on public or private datasets, which changes both the listing and the upload rules.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using SolbeTo.Internal;
using SolbeTo.Messages;
using SolbeTo.Properties;
using SolbeTo.Services;
using TellaZo.DataLayer.Model;
using LorreLio.AppServer.ServiceModel;
using LorreLio.AppServer.ServiceModel.DataLayer;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;
using LorreLio.Repositories.SolrivoV2;
using Microsoft.WindowsAzure.Storage.Core.Util;
using Prism.Commands;
using Prism.Events;
using ServiceStack;
using ServiceStack.Text;

namespace SolbeTo.ViewModels
{
    public abstract class BaseDatasetsViewModel : BaseViewModel
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly IDatasetServices _datasetServices;
        private readonly IGlobalsService _globalsService;
        private readonly IUsersService _usersService;
        private readonly ILoggingService _loggingService;
        private readonly ISolrivoVersionService _solrivoVersionService;
        private readonly ILicenseService _licenseService;
        /// <summary>
        /// Replaced by each dataset creation method, so CancelProcess only signals the most
        /// recently started build or upload.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private ObservableCollection<CloudDataset> _datasets;
        private ObservableCollection<Collection> _collections;
        private bool _isAllItemsSelected;
        private ObservableCollection<SelectionItem> _groupSelections = new ObservableCollection<SelectionItem>();
        private SelectionItem _selectedItem;
        private bool _showSelectionFeature;
        private DelegateCommand _refreshDatasetsCommand;
        /// <summary>
        /// Unfiltered result of the last refresh. FilterList builds Datasets from it and leaves
        /// Datasets empty while it is still null.
        /// </summary>
        private List<CloudDataset> _allDatasets;
        private DelegateCommand _newDatasetCommand;
        /// <summary>
        /// Set just before an upload so that Progress_ProgressChanged treats the next report as the
        /// one that sets _fileSize rather than one that shows a percentage.
        /// </summary>
        private bool _startingReport;
        private long _fileSize;
        /// <summary>
        /// Collection name and version text inserted into the progress message. Both upload methods
        /// share it through the progress handler.
        /// </summary>
        private string _progressMessage;
        private DelegateCommand _deleteDataSetCommand;
        private string _searchString;
        private DelegateCommand _searchCommand;
        private DelegateCommand _clearSearchCommand;
        private DelegateCommand _exportDataSetCommand;
        private DelegateCommand _editNotesCommand;
        private DelegateCommand _editGroupCommand;
        private SelectionItem _selectionItem;
        private DelegateCommand _saveSelectionCommand;
        private DelegateCommand _deleteSelectionCommand;

        /// <summary>
        /// True makes the listing, the new-dataset dialog and the uploads work on public data. Only
        /// one public dataset may be uploaded at a time, no user list is sent, and the dialog's
        /// restriction filter is applied.
        /// </summary>
        protected abstract bool ManagesPublicDatasets();

        protected BaseDatasetsViewModel(IPageDialogService pageDialogService, IDatasetServices datasetServices, IEventAggregator eventAggregator, IGlobalsService globalsService, IUsersService usersService, ILoggingService loggingService, ISolrivoVersionService solrivoVersionService, ILicenseService licenseService)
        {
            _pageDialogService = pageDialogService;
            _datasetServices = datasetServices;
            _globalsService = globalsService;
            _usersService = usersService;
            _loggingService = loggingService;
            _solrivoVersionService = solrivoVersionService;
            _licenseService = licenseService;
            // Other parts of the program can raise these events to show or clear the same wait
            // state this view model uses.
            eventAggregator.GetEvent<StartWaitingEvent>().Subscribe(m =>
            {
                StartWaiting(m);
            });
            eventAggregator.GetEvent<StopWaitingEvent>().Subscribe(StopWaiting);
            // Placeholder row that shows the loading text in the list until the first refresh
            // replaces Datasets through FilterList.
            Datasets = new ObservableCollection<CloudDataset>
            {
                new CloudDataset
                {
                    CollectionSite = Resources.LoadingPleaseWait,
                    UploadedDate = DateTime.Parse("2000-01-01")
                }
            };
            // Nothing in the constructor ends this wait state. It stays until StopWaiting runs,
            // for example in the finally block of ExecuteRefreshDatasets.
            StartWaiting(Resources.LoadingPleaseWait);
            // Restores the saved named selections before any datasets are loaded. They hold only
            // collection ids, so they take effect once Datasets is filled.
            LoadSelectionsList();
        }

        public ObservableCollection<CloudDataset> Datasets
        {
            get
            {
                return _datasets;
            }
            set
            {
                SetProperty(ref _datasets, value);
            }
        }

        public ObservableCollection<Collection> Collections
        {
            get
            {
                return _collections;
            }
            set
            {
                SetProperty(ref _collections, value);
            }
        }

        public bool IsAllItemsSelected
        {
            get
            {
                return _isAllItemsSelected;
            }
            set
            {
                SetProperty(ref _isAllItemsSelected, value);
                if (Datasets == null)
                {
                    return;
                }

                // Pushes the checkbox state onto every row currently shown. Rows of _allDatasets
                // hidden by the filter keep their previous flag.
                foreach (var dataset in Datasets)
                {
                    dataset.IsSelected = value;
                }
            }
        }

        public ObservableCollection<SelectionItem> GroupSelections
        {
            get
            {
                return _groupSelections;
            }
            set
            {
                SetProperty(ref _groupSelections, value);
            }
        }

        public bool HasGroupSelections => _groupSelections.Any();

        public SelectionItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                SetProperty(ref _selectedItem, value);
            }
        }

        public bool ShowSelectionFeature
        {
            get
            {
                return _showSelectionFeature;
            }
            set
            {
                SetProperty(ref _showSelectionFeature, value);
            }
        }

        /// <summary>
        /// The command runs an async void wrapper, so callers of Execute do not wait for the
        /// refresh to finish. Code that must wait calls ExecuteRefreshDatasets directly.
        /// </summary>
        public DelegateCommand RefreshDatasetsCommand => _refreshDatasetsCommand ?? (_refreshDatasetsCommand = new DelegateCommand(ExecuteRefreshDatasetsCommand));
        
        private async void ExecuteRefreshDatasetsCommand()
        {
            await ExecuteRefreshDatasets();
        }

        /// <summary>
        /// Awaitable form of the refresh, for callers that need the list loaded before they
        /// continue.
        /// </summary>
        public async Task ExecuteRefreshDatasets()
        {
            _loggingService.Info($"bdvm:{nameof(ExecuteRefreshDatasetsCommand)}");
            // Clears the select-all flag first, which also unticks the rows of the old list before
            // it is replaced.
            IsAllItemsSelected = false;
            StartWaiting(Resources.Refreshing);
            try
            {
                _loggingService.Info($"bdvm:{nameof(ExecuteRefreshDatasetsCommand)}, load datasets");
                _allDatasets = new List<CloudDataset>();
                var cloudDatasets = await _datasetServices.GetCloudDatasetsAsync(ManagesPublicDatasets());
                // Collections must already be set. Entries with CollID 0 are left out of the
                // listing.
                var collections = Collections.Where(c => c.CollID != 0).ToList();
                _loggingService.Info($"bdvm:{nameof(ExecuteRefreshDatasetsCommand)}, found {collections.Count}");
                // Builds the list in Collections order. A collection with no cloud dataset gets
                // one placeholder row carrying only its id and name, with no UploadedBy set. A
                // collection with cloud datasets gets all of them. Cloud datasets whose
                // CollectionId matches no listed collection are dropped.
                foreach (var collection in collections)
                {
                    if (cloudDatasets.FirstOrDefault(d => d.CollectionId == collection.CollID) == null)
                    {
                        _allDatasets.Add(new CloudDataset
                        {
                            CollectionId = collection.CollID,
                            CollectionSite = collection.CollName
                        });
                    }
                    else
                    {
                        _allDatasets.AddRange(cloudDatasets.Where(d => d.CollectionId == collection.CollID));
                    }
                }

                // Overwrites the site name on the cloud rows with the local collection name, so
                // search and display use the local naming.
                foreach (var dataset in _allDatasets)
                {
                    var collection = collections.FirstOrDefault(c => c.CollID == dataset.CollectionId);
                    if (collection != null)
                    {
                        dataset.CollectionSite = collection.CollName;
                    }
                }

                // Reapplies the current SearchString, so a refresh keeps the user's filter.
                FilterList();

                // A single visible row is preselected so that the actions can run without ticking
                // it first.
                if (Datasets.Count == 1)
                {
                    Datasets.First().IsSelected = true;
                }

                // The selection feature is offered only when the visible rows span more than one
                // collection. Two versions of the same collection count once.
                ShowSelectionFeature = Datasets.DistinctBy(d => d.CollectionId).Count() > 1;
                _loggingService.Info($"bdvm:{nameof(ExecuteRefreshDatasetsCommand)}, done.");
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException || ex is NetworkNotReadyException || ex is HttpRequestException)
            {
                _loggingService.Error(ex, $"bdvm:{nameof(ExecuteRefreshDatasetsCommand)} failed");
                // An unknown API key is detected from the message text, ignoring case. The stored
                // roaming settings are reset and the application shuts down after telling the user
                // to restart.
                if (ex.Message.ToUpper().Contains("APIKEY DOES NOT EXIST"))
                {
                    RoamingSettings.Default.Reset();
                    _pageDialogService.ShowError(Resources.SetupIssueRestartApplication);
                    Application.Current.Shutdown();
                    return;
                }

                // A network-not-ready error shows its own message. All the other listed network
                // errors get the generic cannot-connect text.
                if (ex is NetworkNotReadyException)
                {
                    _pageDialogService.ShowError(ex);
                    return;
                }

                _pageDialogService.ShowError(Resources.CannotConnectToWebServicesError);
            }
            catch (Exception ex)
            {
                // Any other failure is only logged and the user sees no dialog. The finally block
                // still ends the wait state.
                _loggingService.Error(ex, $"bdvm:{nameof(ExecuteRefreshDatasetsCommand)} Exception");
            }
            finally
            {
                StopWaiting();
            }
        }
        public DelegateCommand NewDatasetCommand => _newDatasetCommand ?? (_newDatasetCommand = new DelegateCommand(ExecuteNewDatasetCommand));

        private async void ExecuteNewDatasetCommand()
        {
            try
            {
                BeforeStartProcess();
                // At least one row must be ticked. Public datasets additionally allow only one
                // ticked row.
                if (Datasets.None(c => c.IsSelected))
                {
                    ShowError(Resources.CloudDatasetAskUserToSelectItems);
                    return;
                }

                var isPublicData = ManagesPublicDatasets();

                if (isPublicData)
                {
                    if (Datasets.Count(c => c.IsSelected) > 1)
                    {
                        ShowError(Resources.CloudDatasetCannotUploadMoreThanOnePublicAtaTime);
                        return;
                    }
                }

                bool hasVersion3;
                bool hasOnlyVersion3;
                bool hasOnlyVersion5;
                using (StartWaiting(Resources.LoadingPleaseWait))
                {
                    // Fetches the institution's license activations so the dialog knows which app
                    // versions are in use.
                    var activations = await _licenseService.GetListOfLicensesAsync(_globalsService.InstitutionGuid.ToString(), _globalsService.WebServer.AbsoluteUri, RoamingSettings.Default.ApiKey, true);

                    // An activation with no recorded version counts as version 3. With an empty
                    // activation list, hasVersion3 is false while hasOnlyVersion3 and
                    // hasOnlyVersion5 are both true, because All and None hold for an empty
                    // sequence.
                    hasVersion3 = activations.Activations.Any(a => string.IsNullOrEmpty(a.LastAppVersion) || a.LastAppVersion.StartsWith("3."));
                    hasOnlyVersion3 = activations.Activations.All(a => string.IsNullOrEmpty(a.LastAppVersion) || a.LastAppVersion.StartsWith("3."));
                    hasOnlyVersion5 = activations.Activations.None(a => a.RequireAppLicense);
                }

                // The first ticked row supplies the default name for public data and the version
                // shown in the dialog.
                var dataset = Datasets.First(d => d.IsSelected);
                // For public data the description is preferred, falling back to the site name.
                // Private uploads start with an empty name.
                var collectionName = isPublicData ? dataset.DatasetDescription ?? dataset.CollectionSite : string.Empty;
                var dialogVm = _pageDialogService.ShowNewDatasetDialog(isPublicData, collectionName, hasVersion3, hasOnlyVersion3, hasOnlyVersion5, dataset.Version);
                // A false Result means the dialog was dismissed, and nothing is uploaded.
                if (!dialogVm.Result)
                {
                    return;
                }

                // The dialog's version choice is compared with resource strings. The "both" choice
                // turns on both flags; each specific choice turns on only its own flag.
                var uploadV4 = dialogVm.DatasetVersion == Resources.DatasetVersionBoth ||
                               dialogVm.DatasetVersion == Resources.DatasetVersionSolrivo4;
                var uploadV5 = dialogVm.DatasetVersion == Resources.DatasetVersionBoth ||
                               dialogVm.DatasetVersion == Resources.DatasetVersionSolrivo5;

                using (StartWaiting(Resources.CloudDatasetUpdatingUser))
                {
                    if (!isPublicData)
                    {
                        // Private uploads need at least one handheld user for the customer. The
                        // user list is pushed to the cloud before any dataset is built.
                        var users = _usersService.GetHandheldUserList(_globalsService.CustomerId);
                        if (users.None())
                        {
                            _pageDialogService.ShowError(Resources.NoValidCustomerUsersError);
                            return;
                        }

                        await _datasetServices.SendUsersToCloudDatabase(users);
                    }

                    // Keeps one row per collection, so a collection listed with several versions
                    // is built once per chosen version rather than once per row.
                    var datasets = Datasets.Where(c => c.IsSelected).GroupBy(t => t.CollectionId).Select(c => c.First()).ToList();
                    // Saves the upload set as a named selection. This sets SelectionItem, which
                    // reapplies the ticks to Datasets by collection id.
                    SaveDatasetsWithGroupInformation(datasets);

                    foreach (var selected in datasets.Where(c => c.IsSelected).Select(c => new
                    {
                        ColID = c.CollectionId,
                        CollName = c.CollectionSite
                    }))
                    {
                        WaitMessage = string.Format(Resources.CloudDatasetProcessingFormat, selected.CollName);
                        var collection = Collections.FirstOrDefault(c => c.CollID == selected.ColID);
                        if (collection != null)
                        {
                            // For each collection, version 5 is built and uploaded before version
                            // 4, one after the other.
                            if (uploadV5)
                            {
                                // Days available become 0 when removal is off, and
                                // CreateNewDatasetAsync turns 0 into no end date. An empty garden
                                // name falls back to the collection name. Private data never
                                // carries a publish restriction.
                                await CreateNewDatasetAsync(collection, dialogVm.RemoveAfterDays
                                    ? dialogVm.AvailableDays
                                    : 0, dialogVm.OpenEventsOnly, dialogVm.YearsEvents,
                                    _globalsService.InstitutionGuid.ToString(), isPublicData,
                                    string.IsNullOrEmpty(dialogVm.GardenName)
                                        ? collection.CollName
                                        : dialogVm.GardenName, dialogVm.MaxImageRank,
                                    isPublicData ? dialogVm.RestrictionFilter : PublishRestriction.None,
                                    DataSetModelEnum.ClassSolrivo2);
                            }

                            if (uploadV4)
                            {
                                await CreateNewDatasetAsync(collection, dialogVm.RemoveAfterDays
                                    ? dialogVm.AvailableDays
                                    : 0, dialogVm.OpenEventsOnly, dialogVm.YearsEvents,
                                    _globalsService.InstitutionGuid.ToString(), isPublicData,
                                    string.IsNullOrEmpty(dialogVm.GardenName)
                                        ? collection.CollName
                                        : dialogVm.GardenName, dialogVm.MaxImageRank,
                                    isPublicData ? dialogVm.RestrictionFilter : PublishRestriction.None,
                                    DataSetModelEnum.Default);
                            }
                        }
                    }

                    // Waits two and a half seconds, still inside the wait state, before refreshing
                    // the list.
                    await Task.Delay(2500);
                }

                // The refresh is not awaited. The exceptions it handles are dealt with inside
                // ExecuteRefreshDatasets.
                RefreshDatasetsCommand.Execute();
            }
            catch (LocalDatabaseException ex)
            {
                // Local database errors show their own message. The network errors below are
                // logged and replaced by a generic try-again message.
                ShowError(ex.Message);
            }
            catch (WebException ex)
            {
                _loggingService.Error(ex, @"Message caught, user told to try again later.");
                ShowError(Resources.NetworkError);
            }
            catch (WebServiceException ex)
            {
                _loggingService.Error(ex, @"Message caught, user told to try again later.");
                ShowError(Resources.NetworkError);
            }
            catch (NetworkNotReadyException ex)
            {
                _loggingService.Error(ex, @"Message caught, user told to try again later.");
                ShowError(Resources.NetworkError);
            }
        }

        /// <summary>
        /// Builds one dataset file and uploads it, checking for cancellation after the build and
        /// again after the URL lookup.
        /// </summary>
        private async Task CreateNewDatasetAsync(Collection collection, int daysAvailable, bool openEventsOnly, int eventsNumberOfYears, string customerUuId, bool isPublicData, string datasetDescription, int maxImageRank, PublishRestriction restrictionFilter, DataSetModelEnum model)
        {
            // A new token source per call lets CancelProcess stop this particular build or upload.
            _cancellationTokenSource = new CancellationTokenSource();
            var companyFolder = FileHelpers.GetCompanyFolder();
            // A GUID file name keeps the temporary files of different collections and versions
            // apart in the company folder.
            var fileName = Guid.NewGuid().ToString();
            var path = Path.Combine(companyFolder, fileName);
            // ClassSolrivo2 models are labelled and uploaded as app version 5.0, and every other
            // model as 4.0.
            var appVersion = model == DataSetModelEnum.ClassSolrivo2 ? "5.0" : "4.0";
            WaitMessage = string.Format(Resources.CreateDataset1Format, collection.CollName + ", version " + appVersion);
            // The database build runs on the thread pool, and the token lets CancelProcess stop
            // it.
            var result = await Task.Run(() =>
                _datasetServices.Create(path, collection.CollID, isPublicData, maxImageRank, openEventsOnly,
                    eventsNumberOfYears, restrictionFilter,
                    _cancellationTokenSource.Token, model));
            // After a cancelled build the partial file is removed and no error is shown, even if
            // Create also reported failure.
            if (IsCancelled)
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                return;
            }

            if (!result)
            {
                _pageDialogService.ShowError(_datasetServices.LastErrorMessage);
                return;
            }

            // Looks up the collection's server URL off the UI thread. The result is null when the
            // lookup fails or finds no row.
            var gardenUrl = await Task.Run(() => GetGardenUrl(collection.CollID));
            if (IsCancelled)
            {
                return;
            }

            // Progress is created on the calling thread. With a UI synchronization context,
            // ProgressChanged therefore runs there and can set WaitMessage directly.
            var progress = new Progress<StorageProgress>();
            progress.ProgressChanged += Progress_ProgressChanged;
            WaitMessage = string.Format(Resources.CreateDataset2Format, collection.CollName + ", version " + appVersion, @"0");
            // A value of 0 days means the dataset never expires (DateTime.MaxValue). Otherwise,
            // for example, 30 days gives an end date 30 days after the current UTC time.
            var endDate = daysAvailable == 0 ? DateTime.MaxValue : DateTime.UtcNow.AddDays(daysAvailable);
            // Arms the progress handler so that the first report records the file size instead of
            // a percentage.
            _startingReport = true;
            _progressMessage = collection.CollName + ", version " + appVersion;

            // The upload, and the cloud cleanup that follows a success, run on the thread pool. An
            // error dialog appears only when the upload returned false and the service left a
            // non-empty error message, so a failed upload with no message stays silent.
            if (!await Task.Run(
                    async () =>
                    {
                        var upload = await _datasetServices.SendFileToCloudAsync(path,
                            datasetDescription,
                            isPublicData, _globalsService.PersInit, endDate,
                            customerUuId, collection.CollID,
                            progress,
                            _cancellationTokenSource.Token, gardenUrl,
                            appVersion);

                        if (upload)
                        {
                            await _datasetServices.CleanupCloudDataSets();
                        }

                        return upload;
                    })
                && 
                (!String.IsNullOrEmpty(_datasetServices.LastErrorMessage)))
            {
                _pageDialogService.ShowError(_datasetServices.LastErrorMessage);
            }

            // The temporary file is deleted whether or not the upload succeeded.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Follows the same steps as CreateNewDatasetAsync for callers that need the outcome.
        /// Create runs on the calling thread and there are no cancellation checks. Returns false
        /// when the build fails, otherwise the upload result.
        /// </summary>
        public async Task<bool> CreateNewDataSetBatchAsync(Collection collection, int daysAvailable, bool openEventsOnly, int eventYears, string customerUuId, bool isPublicData, string datasetDescription, int maxImageRank, PublishRestriction restrictionFilter, DataSetModelEnum model)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            var companyFolder = FileHelpers.GetCompanyFolder();
            var fileName = Guid.NewGuid().ToString();
            var path = Path.Combine(companyFolder, fileName);
            var appVersion = model == DataSetModelEnum.ClassSolrivo2 ? "5.0" : "4.0";

            // This wait text names only the collection, without the version suffix used by the
            // interactive path.
            WaitMessage = string.Format(Resources.CreateDataset1Format, collection.CollName);
            if (!_datasetServices.Create(path, collection.CollID, isPublicData,
                maxImageRank, openEventsOnly, eventYears, restrictionFilter,
                _cancellationTokenSource.Token, model))
            {
                _pageDialogService.ShowError(_datasetServices.LastErrorMessage);
                return false;
            }

            var gardenUrl = await Task.Run(() => GetGardenUrl(collection.CollID));

            var progress = new Progress<StorageProgress>();
            progress.ProgressChanged += Progress_ProgressChanged;
            WaitMessage = string.Format(Resources.CreateDataset2Format, collection.CollName, @"0");
            var endDate = daysAvailable == 0
                ? DateTime.MaxValue
                : DateTime.UtcNow.AddDays(daysAvailable);
            _startingReport = true;
            _progressMessage = collection.CollName + ", version " + appVersion;

            var result = await _datasetServices.SendFileToCloudAsync(path,
                datasetDescription,
                isPublicData, _globalsService.PersInit, endDate,
                customerUuId, collection.CollID,
                progress,
                _cancellationTokenSource.Token, gardenUrl,
                model == DataSetModelEnum.ClassSolrivo2 ? "5.0" : "4.0");
            // The temporary file is removed after any upload attempt, before the result is
            // returned.
            if (File.Exists(path))
            {
                File.Delete(path);
            }

            return result;
        }

        /// <summary>
        /// Reads the collection's web service URL from the server-side repository and returns its
        /// scheme, host and port followed by a single slash. Returns null on any of the failures
        /// handled below or when no row exists.
        /// </summary>
        private static string GetGardenUrl(int collectionId)
        {
            try
            {
                using (var repo = new CollExplRepo("SERVER"))
                {
                    var collExpl = repo.GetByCollID(collectionId);
                    if (collExpl != null)
                    {
                        // For example, a WSUrl whose path is /a/b has /a/b replaced by /, which
                        // leaves only the site root.
                        var uri = new Uri(collExpl.WSUrl);
                        return uri.AbsoluteUri.Replace(uri.AbsolutePath, "/");
                    }
                }
            }
            catch (UriFormatException)
            {
                // Each handled failure calls CloseConnection on the dialect provider instance,
                // then falls through to return null.
                SqliteOrmLiteDialectProviderEx.Instance.CloseConnection();
            }
            catch (ArgumentException)
            {
                SqliteOrmLiteDialectProviderEx.Instance.CloseConnection();
            }
            catch(SqlException)
            {
                SqliteOrmLiteDialectProviderEx.Instance.CloseConnection();
            }
            catch (IOException)
            {
                SqliteOrmLiteDialectProviderEx.Instance.CloseConnection();
            }

            return null;
        }

        /// <summary>
        /// Depends on the _fileSize and _progressMessage values set by the upload method that armed
        /// _startingReport.
        /// </summary>
        private void Progress_ProgressChanged(object sender, StorageProgress e)
        {
            // The first report after arming only records its BytesTransferred in _fileSize. Later
            // reports are shown as percentages of that value.
            if (_startingReport)
            {
                _startingReport = false;
                _fileSize = e.BytesTransferred;
                return;
            }

            // The message is updated only at integer percentages divisible by 5. With _fileSize
            // 2000, 500 bytes gives 25 and is shown, while 520 bytes gives 26 and is skipped.
            if (e.BytesTransferred * 100 / _fileSize % 5 != 0)
            {
                return;
            }

            WaitMessage = String.Format(Resources.CreateDataset2Format, _progressMessage, e.BytesTransferred * 100 / _fileSize);
        }

        /// <summary>
        /// Besides the base cancellation, signals the token of the latest creation, which stops the
        /// Create call or upload that received it.
        /// </summary>
        protected override void CancelProcess()
        {
            base.CancelProcess();
            _cancellationTokenSource?.Cancel();
        }

        public DelegateCommand DeleteDataSetCommand => _deleteDataSetCommand ?? (_deleteDataSetCommand = new DelegateCommand(ExecuteDeleteDataSetCommand));
        
        /// <summary>
        /// Asks for confirmation, deletes the dataset of every ticked row by its file name, then
        /// refreshes.
        /// </summary>
        private async void ExecuteDeleteDataSetCommand()
        {
            if (Datasets.Count(c => c.IsSelected) == 0)
            {
                ShowError(Resources.CloudDatasetAskUserToSelectItems);
                return;
            }

            if (!_pageDialogService.AsQuestion(Resources.CloudDatasetsDeleteQuestion, Resources.ReadyForInboxDeleteTitle))
            {
                return;
            }

            try
            {
                // Each delete is awaited in turn. Rows whose collection is no longer in
                // Collections are skipped.
                using (StartWaiting())
                {
                    foreach (var dataset in Datasets.Where(c => c.IsSelected))
                    {
                        WaitMessage = string.Format(Resources.CloudDatasetDeleteFormat, dataset.CollectionSite);
                        var collection = Collections.FirstOrDefault(c => c.CollID == dataset.CollectionId);
                        if (collection != null)
                        {
                            await _datasetServices.DeleteDatasetAsync(_globalsService.CustomerId, collection.CollID, dataset.FileName, _globalsService.PersInit);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException || ex is NetworkNotReadyException || ex is HttpRequestException)
            {
                // A network failure stops the remaining deletes. The list is still refreshed
                // afterwards so it shows what was actually removed.
                _loggingService.Error(ex, $"bdvm:{nameof(ExecuteDeleteDataSetCommand)} failed");
                ShowError(Resources.NetworkError);
            }

            RefreshDatasetsCommand.Execute();
        }

        public string SearchString
        {
            get
            {
                return _searchString;
            }
            set
            {
                SetProperty(ref _searchString, value);
            }
        }

        /// <summary>
        /// Search runs only through this command. Setting SearchString alone does not change the
        /// list.
        /// </summary>
        public DelegateCommand SearchCommand => _searchCommand ?? (_searchCommand = new DelegateCommand(ExecuteSearchCommand));

        private void ExecuteSearchCommand()
        {
            FilterList();
        }

        /// <summary>
        /// Rebuilds Datasets from _allDatasets using the first rule that applies: no data, empty
        /// search, the "not uploaded" or "uploaded" keyword, a date, or free text. Each rule
        /// creates a new collection, so bindings see the list replaced rather than changed.
        /// </summary>
        private void FilterList()
        {
            if (_allDatasets == null)
            {
                Datasets = new ObservableCollection<CloudDataset>();
                return;
            }

            if (string.IsNullOrEmpty(SearchString))
            {
                Datasets = new ObservableCollection<CloudDataset>(_allDatasets);
                return;
            }

            var searchStringUpper = SearchString.ToUpper();
            // A keyword must match the whole search text, ignoring case. Rows are split by whether
            // UploadedBy is set.
            if (searchStringUpper == Resources.NotUploaded.ToUpper())
            {
                Datasets = new ObservableCollection<CloudDataset>(_allDatasets.Where(c => c.UploadedBy == null));
                return;
            }

            if (searchStringUpper == Resources.Uploaded.ToUpper())
            {
                Datasets = new ObservableCollection<CloudDataset>(_allDatasets.Where(c => c.UploadedBy != null));
                return;
            }

            // Text that parses as a date under the current culture matches rows uploaded on that
            // calendar day, ignoring the time of day.
            if (DateTime.TryParse(searchStringUpper, out var date))
            {
                Datasets = new ObservableCollection<CloudDataset>(_allDatasets.Where(c => c.UploadedDate != null && c.UploadedDate.Value.Day == date.Day && c.UploadedDate.Value.Month == date.Month && c.UploadedDate.Value.Year == date.Year));
                return;
            }

            // Free text is matched as an upper-cased substring against site, group, notes and
            // uploader. A null group, note or uploader never matches.
            var filtered = _allDatasets.Where(c => c.CollectionSite.ToUpper().Contains(searchStringUpper) || (c.Group != null && c.Group.ToUpper().Contains(searchStringUpper)) || (c.Notes != null && c.Notes.ToUpper().Contains(searchStringUpper)) || (c.UploadedBy != null && c.UploadedBy.ToUpper().Contains(searchStringUpper)));
            Datasets = new ObservableCollection<CloudDataset>(filtered);
        }

        public DelegateCommand ClearSearchCommand => _clearSearchCommand ?? (_clearSearchCommand = new DelegateCommand(ExecuteClearSearchCommand));

        private void ExecuteClearSearchCommand()
        {
            // Clears the text and reapplies the filter, which restores the full list.
            SearchString = string.Empty;
            FilterList();
        }

        public DelegateCommand ExportDataSetCommand => _exportDataSetCommand ?? (_exportDataSetCommand = new DelegateCommand(ExecuteExportDataSetCommand));

        /// <summary>
        /// Builds a local database file for each ticked collection in the company folder, then
        /// moves the files into a folder the user picks.
        /// </summary>
        private async void ExecuteExportDataSetCommand()
        {
            if (Datasets.None(c => c.IsSelected))
            {
                ShowError(Resources.CloudDatasetAskUserToSelectItems);
                return;
            }

            // Only successfully built files are collected. A failed build returns an empty path
            // and is skipped.
            var dataSetFilenames = new List<string>();

            try
            {
                using (StartWaiting(Resources.CloudDatasetUpdatingUser))
                {
                    var isVersion5 = await _solrivoVersionService.IsVersion2Async();
                    isVersion5 = true;

                    foreach (var dataset in Datasets.Where(c => c.IsSelected))
                    {
                        WaitMessage = string.Format(Resources.CloudDatasetProcessingFormat, dataset.CollectionSite);
                        var collection = Collections.FirstOrDefault(c => c.CollID == dataset.CollectionId);
                        if (collection != null)
                        {
                            // Export uses fixed options: public data, maxImageRank 0,
                            // openEventsOnly false, eventsYears 2 and the OnlyTraitsAndFotos
                            // restriction.
                            var dataSetFilename = await CreateDatasetAsync(collection, true, 0, false, 2,
                                PublishRestriction.OnlyTraitsAndFotos,
                                isVersion5 ? DataSetModelEnum.ClassSolrivo2 : DataSetModelEnum.Default);
                            if (!string.IsNullOrEmpty(dataSetFilename))
                            {
                                dataSetFilenames.Add(dataSetFilename);
                            }
                        }
                    }
                }
            }
            catch (LocalDatabaseException ex)
            {
                // A local database error stops the export before any file is moved.
                _loggingService.Error(ex, @"ExecuteExportDataSetCommand failed");
                _pageDialogService.ShowError(Resources.DatabaseError);
                return;
            }

            // When nothing was built, no folder dialog is shown.
            if (dataSetFilenames.None())
            {
                return;
            }

            // The folder picker starts at the desktop, and an empty result is treated as cancel.
            var folderPath = _pageDialogService.SelectExportFolder(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
            if (string.IsNullOrEmpty(folderPath))
            {
                return;
            }

            foreach (var dataSetFilename in dataSetFilenames)
            {
                try
                {
                    var filename = Path.GetFileName(dataSetFilename);
                    if (!String.IsNullOrEmpty(filename))
                    {
                        var finalName = Path.Combine(folderPath, filename);
                        // An existing file with the same name is kept. The moved file gets a
                        // timestamp suffix before its extension instead.
                        if (File.Exists(finalName))
                        {
                            var name = Path.GetFileNameWithoutExtension(finalName);
                            name = name + "-" + DateTime.Now.ToString("yyyy-dd-M-HH-mm-ss");
                            finalName = Path.Combine(folderPath, name + Path.GetExtension(finalName));
                        }
                        File.Move(dataSetFilename, finalName);
                    }
                }
                catch (IOException ex)
                {
                    // A failed move is reported, and the loop continues with the next file.
                    _pageDialogService.ShowError(ex);
                }
            }
        }

        /// <summary>
        /// The file name comes from the collection name with a .db3 extension. Returns the full
        /// path on success and an empty string on failure.
        /// </summary>
        private async Task<string> CreateDatasetAsync(Collection collection, bool isPublicData, int maxImageRank, bool openEventsOnly, int eventsYears, PublishRestriction restrictionFilter, DataSetModelEnum model)
        {
            _cancellationTokenSource = new CancellationTokenSource();
            var companyFolder = FileHelpers.GetCompanyFolder();

            var databaseFileName = collection.CollName + ".db3";
            // Characters not allowed in file names become '-', so a collection named A/B gives
            // A-B.db3.
            foreach (var invalid in Path.GetInvalidFileNameChars())
            {
                databaseFileName = databaseFileName.Replace(invalid, '-');
            }

            var path = Path.Combine(companyFolder, databaseFileName);
            WaitMessage = string.Format(Resources.CreateDataset1Format, collection.CollName);

            var result = await Task.Run(() =>
                _datasetServices.Create(path, collection.CollID, isPublicData, maxImageRank, openEventsOnly,
                    eventsYears, restrictionFilter,
                    _cancellationTokenSource.Token, model));

            return result ? path : string.Empty;
        }

        public DelegateCommand EditNotesCommand => _editNotesCommand ?? (_editNotesCommand = new DelegateCommand(ExecuteEditNotesCommand));

        /// <summary>
        /// Edits the notes of one collection's dataset. With only one visible row, that row is used
        /// even if it is not ticked.
        /// </summary>
        private async void ExecuteEditNotesCommand()
        {
            if (!HasAccess())
            {
                return;
            }

            var selectedItems = Datasets.Count == 1 ? Datasets.ToList() : Datasets.Where(i => i.IsSelected).ToList();
            if (selectedItems.None())
            {
                ShowError(Resources.SelectOneItemErrorMessage);
                return;
            }

            // Notes belong to a single collection, so more than one ticked row is rejected.
            if (selectedItems.Count > 1)
            {
                ShowError(Resources.SelectOnlyOneItemErrorMessage);
                return;
            }

            var first = selectedItems.Select(d => new
            {
                d.Notes,
                d.CollectionId
            }).First();

            // A null result means the dialog was cancelled. An empty string is saved as given.
            var notes = _pageDialogService.ShowEditLicenseNotesDialog(first.Notes);
            if (notes == null)
            {
                return;
            }

            try
            {
                using (StartWaiting(Resources.ProcessingPleaseWait))
                {
                    await _datasetServices.SaveNote(_globalsService.InstitutionGuid.ToString(), first.CollectionId,
                        notes, _globalsService.WebServer.AbsoluteUri, RoamingSettings.Default.ApiKey);
                    // The refresh starts only if the command can execute, and it is not awaited.
                    if (RefreshDatasetsCommand.CanExecute())
                    {
                        RefreshDatasetsCommand.Execute();
                    }
                }
            }
            catch (WebException)
            {
                // Only WebException is handled here, and it is shown as a server timeout message.
                _pageDialogService.ShowError(Resources.ServerTimeoutTryAgain);
            }
        }

        private bool HasAccess()
        {
            return _usersService.IsUserAllowed();
        }

        public DelegateCommand EditGroupCommand => _editGroupCommand ?? (_editGroupCommand = new DelegateCommand(ExecuteEditGroupCommand));

        /// <summary>
        /// Unlike notes, a group can be set for several ticked collections at once.
        /// </summary>
        private async void ExecuteEditGroupCommand()
        {
            if (!HasAccess())
            {
                return;
            }

            var selectedItems = Datasets.Count == 1 ? Datasets.ToList() : Datasets.Where(i => i.IsSelected).ToList();
            if (selectedItems.None())
            {
                ShowError(Resources.SelectOneItemErrorMessage);
                return;
            }

            // The first selected row supplies the current group for the dialog and the version
            // that is sent along with all the collection ids.
            var first = selectedItems.Select(d => new
            {
                d.Group,
                d.Version
            }).First();

            var group = _pageDialogService.ShowEditLicenseGroupDialog(first.Group);
            if (group == null)
            {
                return;
            }

            try
            {
                using (StartWaiting(Resources.ProcessingPleaseWait))
                {
                    await _datasetServices.SaveGroup(_globalsService.InstitutionGuid.ToString(), selectedItems.Select(x => x.CollectionId).ToList(), first.Version,
                        group, _globalsService.WebServer.AbsoluteUri, RoamingSettings.Default.ApiKey);
                    if (RefreshDatasetsCommand.CanExecute())
                    {
                        RefreshDatasetsCommand.Execute();
                    }
                }
            }
            catch (WebException)
            {
                _pageDialogService.ShowError(Resources.ServerTimeoutTryAgain);
            }
        }

        /// <summary>
        /// Setting a non-null selection reapplies it to Datasets at once. Setting null only clears
        /// the property and leaves the ticks as they are.
        /// </summary>
        public SelectionItem SelectionItem
        {
            get
            {
                return _selectionItem;
            }
            set
            {
                SetProperty(ref _selectionItem, value);
                if (value == null)
                {
                    return;
                }

                ApplySelection(value);
            }
        }

        public DelegateCommand SaveSelectionCommand => _saveSelectionCommand ?? (_saveSelectionCommand = new DelegateCommand(ExecuteSaveSelectionCommand));

        private void ExecuteSaveSelectionCommand()
        {
            // Saves one row per collection, as the upload path does.
            var datasets = Datasets.Where(c => c.IsSelected).GroupBy(t => t.CollectionId).Select(c => c.First()).ToList();
            SaveDatasetsWithGroupInformation(datasets);
        }

        private void SaveDatasetsWithGroupInformation(List<CloudDataset> datasets)
        {
            if (datasets.None())
            {
                return;
            }

            // Text is the display label and Identifier is the duplicate key. Sites A and B give
            // the Text "A, B" and the Identifier "A,B".
            var selectionItem = new SelectionItem
            {
                Collections = datasets.Select(d => d.CollectionId).ToList(),
                Text = string.Join(", ", datasets.Select(d => d.CollectionSite)),
                Identifier = string.Join(",", datasets.Select(d => d.CollectionSite))
            };
            // Labels longer than 50 characters are cut to 50 and given a trailing "...", so such a
            // label ends up 53 characters long.
            if (selectionItem.Text.Length > 50 && !selectionItem.Text.EndsWith("..."))
            {
                selectionItem.Text = selectionItem.Text.Substring(0, 50) + "...";
            }

            // A selection with the same site list in the same order is not added again, but it
            // still becomes the current selection.
            if (GroupSelections.None(g => g.Identifier == selectionItem.Identifier))
            {
                GroupSelections.Add(selectionItem);
            }

            // The whole list is serialized to the DatasetSelections setting on every save.
            Settings.Default.DatasetSelections = GroupSelections.ToList().SerializeToString();
            // Setting SelectionItem reapplies the saved ticks through ApplySelection.
            SelectionItem = selectionItem;
        }

        private void ApplySelection(SelectionItem item)
        {
            foreach (var dataset in Datasets)
            {
                // A row is ticked exactly when its collection id is in the selection, so every
                // other visible row is unticked.
                dataset.IsSelected = item.Collections.Any(c => c == dataset.CollectionId);
            }
        }

        /// <summary>
        /// An empty setting gives an empty list. Otherwise the stored JSON is read back with the
        /// ServiceStack serializer.
        /// </summary>
        private void LoadSelectionsList()
        {
            if (string.IsNullOrEmpty(Settings.Default.DatasetSelections))
            {
                GroupSelections = new ObservableCollection<SelectionItem>();
                return;
            }

            var groupSelections =
                JsonSerializer.DeserializeFromString<List<SelectionItem>>(Settings.Default.DatasetSelections);
            GroupSelections = new ObservableCollection<SelectionItem>(groupSelections);
        }

        public DelegateCommand DeleteSelectionCommand => _deleteSelectionCommand ?? (_deleteSelectionCommand = new DelegateCommand(ExecuteDeleteSelectionCommand));

        /// <summary>
        /// Removes the current selection from the list and clears all ticks. Setting SelectionItem
        /// to null leaves the ticks alone, so the loop clears them.
        /// </summary>
        private void ExecuteDeleteSelectionCommand()
        {
            if (SelectionItem == null)
            {
                return;
            }

            GroupSelections.Remove(SelectionItem);
            SelectionItem = null;
            foreach (var dataset in Datasets)
            {
                dataset.IsSelected = false;
            }
        }
    }
}
