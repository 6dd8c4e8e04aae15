/*
 * Drives a desktop screen that lists cloud datasets for local collections and offers commands to
 * build, upload, delete, export and search them. A refresh fetches cloud datasets through the
 * dataset services and merges them with the local Collections whose ID is non-zero into a master
 * list. FilterList then derives the bound Datasets from that list using SearchString. Create,
 * delete and export act on the rows whose IsSelected is set, match each row back to a Collection
 * by ID, and run inside a wait scope whose message reports progress. Each build replaces a shared
 * cancellation token source, which CancelProcess cancels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using IrisAppMan.Internal;
using IrisAppMan.Messages;
using IrisAppMan.Properties;
using IrisAppMan.Services;
using LorreLio.AppServer.ServiceModel.DataLayer;
using LorreLio.BusinessLayer.Services;
using LorreLio.DataLayer.Model;
using LorreLio.Repositories;
using Microsoft.WindowsAzure.Storage.Core.Util;
using Prism.Commands;
using Prism.Events;
using ServiceStack;

namespace IrisAppMan.ViewModels
{
    public abstract class BaseDatasetsViewModel : BaseViewModel
    {
        private readonly IPageDialogService _pageDialogService;
        private readonly IDatasetServices _datasetServices;
        private readonly IGlobalsService _globalsService;
        private readonly IUsersService _usersService;
        private readonly ILoggingService _loggingService;
        /// <summary>
        /// Replaced at the start of every build, so CancelProcess cancels the most recent build; it
        /// is null until the first build starts.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private ObservableCollection<CloudDataset> _dataSets;
        private ObservableCollection<Collection> _collections;
        private bool _isAllItemsSelected;
        private DelegateCommand _refreshDatasetsCommand;
        /// <summary>
        /// Unfiltered rows from the last refresh; FilterList copies from it into Datasets, and
        /// while it is null the filter produces an empty list.
        /// </summary>
        private List<CloudDataset> _allDatasets;
        private DelegateCommand _newDatasetCommand;
        /// <summary>
        /// Armed just before an upload so that Progress_ProgressChanged treats the next report as
        /// the file size instead of showing it as a percentage.
        /// </summary>
        private bool _startingReport;
        /// <summary>
        /// Byte count taken from the first progress report of an upload; every later report is
        /// shown as a percentage of it.
        /// </summary>
        private long _fileSize;
        private string _collectionName;
        private DelegateCommand _deleteDataSetCommand;
        private string _searchString;
        private DelegateCommand _searchCommand;
        private DelegateCommand _clearSearchCommand;
        private DelegateCommand _exportDataSetCommand;

        /// <summary>
        /// When true, a refresh asks for public cloud datasets and a build accepts one selected
        /// row, offers that row's description as the default and uses the dialog's restriction
        /// filter. When false, handheld users are sent first and PublishRestriction.None is used.
        /// </summary>
        public abstract bool ManagesPublicDatasets();

        protected BaseDatasetsViewModel(IPageDialogService pageDialogService, IDatasetServices datasetServices, IEventAggregator eventAggregator, IGlobalsService globalsService, IUsersService usersService, ILoggingService loggingService)
        {
            this._pageDialogService = pageDialogService;
            this._datasetServices = datasetServices;
            this._globalsService = globalsService;
            this._usersService = usersService;
            this._loggingService = loggingService;

            // Lets other parts of the application start and stop this view model's wait state
            // through the event aggregator.
            eventAggregator.GetEvent<StartWaitingEvent>().Subscribe((m) => { this.StartWaiting(m); });
            eventAggregator.GetEvent<StopWaitingEvent>().Subscribe(StopWaiting);

            this.Datasets = new ObservableCollection<CloudDataset>();
            // A single placeholder row that shows the loading text until FilterList replaces
            // Datasets.
            this.Datasets.Add(new CloudDataset()
            {
                CollectionSite = Resources.LoadingPleaseWait,
                UploadedDate = DateTime.Parse("2000-01-01")
            });
            // Ended by the finally block of ExecuteRefreshDatasets or by a StopWaitingEvent.
            this.StartWaiting(Resources.LoadingPleaseWait);
        }

        public ObservableCollection<CloudDataset> Datasets
        {
            get => this._dataSets;
            set => this.SetProperty(ref this._dataSets, value);
        }

        public ObservableCollection<Collection> Collections
        {
            get => this._collections;
            set => this.SetProperty(ref this._collections, value);
        }

        public bool IsAllItemsSelected
        {
            get => this._isAllItemsSelected;
            // Pushes the flag onto the rows currently in Datasets only, so rows hidden by the
            // search filter keep their own selection.
            set
            {
                this.SetProperty(ref this._isAllItemsSelected, value);
                if (this.Datasets == null) return;
                foreach (var c in this.Datasets)
                {
                    c.IsSelected = value;
                }
            }
        }

        public DelegateCommand RefreshDatasetsCommand =>
            this._refreshDatasetsCommand ?? (this._refreshDatasetsCommand = new DelegateCommand(this.ExecuteRefreshDatasetsCommand));

        /// <summary>
        /// Declared async void so that DelegateCommand can bind it as an Action;
        /// ExecuteRefreshDatasets catches every exception itself.
        /// </summary>
        private async void ExecuteRefreshDatasetsCommand()
        {
            await this.ExecuteRefreshDatasets();
        }

        public async Task ExecuteRefreshDatasets()
        {
            this._loggingService.Info("bdvm:ExecuteRefreshDatasetsCommand");
            // Unselects the rows still showing before they are replaced.
            this.IsAllItemsSelected = false;
            this.StartWaiting(Resources.Refreshing);
            try
            {
                this._loggingService.Info("bdvm:ExecuteRefreshDatasetsCommand, load datasets");
                // The master list is reset first; if the fetch throws, FilterList is not reached
                // and Datasets keeps its previous rows.
                this._allDatasets = new List<CloudDataset>();
                var cloudData = await this._datasetServices.GetCloudDatasetsAsync(this.ManagesPublicDatasets()).ConfigureAwait(true);

                // Collections with ID 0 get no row.
                var localCollections = this.Collections.Where(c => c.CollID != 0).ToList();

                this._loggingService.Info($"bdvm:ExecuteRefreshDatasetsCommand, found {localCollections.Count}");

                // Each local collection contributes either all of its cloud datasets or, when the
                // cloud has none, one blank row holding only its ID and name. A blank row has no
                // UploadedBy, so it matches the "not uploaded" search. For example, with local IDs
                // 3 and 7 and cloud rows for 3, 3 and 9, the result is two rows for 3 and a blank
                // row for 7; the row for 9 is dropped.
                foreach (var collection in localCollections)
                {
                    if (cloudData.FirstOrDefault(d => d.CollectionId == collection.CollID) == null)
                    {
                        this._allDatasets.Add(new CloudDataset()
                        {
                            CollectionId = collection.CollID,
                            CollectionSite = collection.CollName
                        });
                    }
                    else
                    {
                        this._allDatasets.AddRange(cloudData.Where(d => d.CollectionId == collection.CollID));
                    }

                }
                // Overwrites the cloud's site name with the local collection name, so the
                // displayed and searched name always comes from the local database.
                foreach (CloudDataset dataset in this._allDatasets)
                {
                    var collection = localCollections.FirstOrDefault(c => c.CollID == dataset.CollectionId);
                    if (collection != null)
                    {
                        dataset.CollectionSite = collection.CollName;
                    }
                }


                this.FilterList();
                this._loggingService.Info("bdvm:ExecuteRefreshDatasetsCommand, done.");
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException || ex is NetworkNotReadyException || ex is HttpRequestException)
            {
                this._loggingService.Error(ex, "bdvm:ExecuteRefreshDatasetsCommand failed");

                // A service reply saying the API key does not exist resets the saved settings to
                // their defaults and closes the application. The finally block still runs after
                // the return.
                if (ex.Message.ToUpper().Contains("APIKEY DOES NOT EXIST"))
                {
                    Settings.Default.Reset();
                    this._pageDialogService.ShowError(Resources.SetupIssueRestartApplication);
                    Application.Current.Shutdown();
                    return;
                }

                // A network-not-ready failure shows the exception itself; other web failures show
                // a generic connection message.
                if (ex is NetworkNotReadyException)
                {
                    this._pageDialogService.ShowError(ex);
                }
                else
                {
                    this._pageDialogService.ShowError(Resources.CannotConnectToWebServicesError);
                }
            }
            catch (Exception ex)
            {
                // Any other failure is only logged, so the user sees no dialog and Datasets keeps
                // its previous rows.
                this._loggingService.Error(ex, "bdvm:ExecuteRefreshDatasetsCommand Exception");
            }
            finally
            {
                // Runs on every path, including the shutdown branch, and ends the wait started at
                // the top of the method.
                this.StopWaiting();
            }
        }

        public DelegateCommand NewDatasetCommand =>
            this._newDatasetCommand ?? (this._newDatasetCommand = new DelegateCommand(this.ExecuteNewDatasetCommand));

        /// <summary>
        /// Validates the selection, asks for the dataset options in a dialog, then builds and
        /// uploads one dataset per selected row and refreshes the list afterwards.
        /// </summary>
        private async void ExecuteNewDatasetCommand()
        {
            try
            {
                this.BeforeStartProcess();

                if (this.Datasets.None(c => c.IsSelected))
                {
                    this.ShowError(Resources.CloudDatasetAskUserToSelectItems);
                    return;
                }

                var isPublicData = this.ManagesPublicDatasets();
                if (isPublicData)
                {
                    // Only one public dataset can be uploaded per run.
                    if (this.Datasets.Count(c => c.IsSelected) > 1)
                    {
                        this.ShowError(Resources.CloudDatasetCannotUploadMoreThanOnePublicAtaTime);
                        return;
                    }
                }

                var firstDataset = this.Datasets.First(d => d.IsSelected);
                // For public data the default is the row's description, or its site name when the
                // description is null; for private data it is empty.
                var defaultDesc = isPublicData ? firstDataset.DatasetDescription ?? firstDataset.CollectionSite : string.Empty;
                var dialogVm = this._pageDialogService.ShowNewDatasetDialog(isPublicData, defaultDesc);

                // If the dialog is cancelled, nothing is built.
                if (!dialogVm.Result) return;

                // The wait scope returned here is disposed when the block exits, including the
                // early return below.
                using (this.StartWaiting(Resources.CloudDatasetUpdatingUser))
                {
                    if (!isPublicData)
                    {
                        // Private datasets need the customer's handheld users in the cloud before
                        // any dataset is sent; with no users, the whole run stops.
                        var cUsers = this._usersService.GetHandheldUserList(this._globalsService.CustomerId);
                        if (cUsers.None())
                        {
                            this._pageDialogService.ShowError(Resources.NoValidCustomerUsersError);
                            return;
                        }

                        await this._datasetServices.SendUsersToCloudDatabase(cUsers);
                    }

                    // Create the databases
                    foreach (var dataset in this.Datasets.Where(c => c.IsSelected))
                    {
                        this.WaitMessage = Resources.CloudDatasetProcessingFormat.Fmt(dataset.CollectionSite);
                        var col = this.Collections.FirstOrDefault(c => c.CollID == dataset.CollectionId);
                        if (col == null) continue;

                        // An unchecked RemoveAfterDays passes 0 days, which means no expiry, and
                        // an empty garden name falls back to the collection name. A failed build
                        // shows its own error inside CreateNewDatasetAsync, and the loop carries
                        // on with the next row.
                        await this.CreateNewDatasetAsync(col
                            , dialogVm.RemoveAfterDays ? dialogVm.AvailableDays : 0
                            , this._globalsService.InstitutionGuid.ToString()
                            , isPublicData
                            , string.IsNullOrEmpty(dialogVm.GardenName) ? col.CollName : dialogVm.GardenName
                            , dialogVm.MaxImageRank
                            , isPublicData
                                ? dialogVm.RestrictionFilter
                                : PublishRestriction.None).ConfigureAwait(true);
                    }

                    await Task.Delay(TimeSpan.FromSeconds(2.5));
                }
                // Runs after the wait scope has been disposed; Execute starts the async refresh
                // without awaiting it.
                this.RefreshDatasetsCommand.Execute();
            }
            catch (LocalDatabaseException ex)
            {
                this._pageDialogService.ShowError(ex);
            }
        }

        /// <summary>
        /// Builds the collection's database at a GUID-named path in the shared temp folder and
        /// uploads it with progress reports. After a successful upload it cleans up the cloud
        /// datasets, and it deletes the local file afterwards. Returns false when the build is
        /// cancelled or fails.
        /// </summary>
        private async Task<bool> CreateNewDatasetAsync(Collection collection
            , int daysAvailable, string customerUuId
            , bool isPublicData
            , string datasetDescription
            , int maxImageRank
            , PublishRestriction restrictionFilter)
        {
            // A fresh source is used so that a cancellation from an earlier build does not stop
            // this one.
            this._cancellationTokenSource = new CancellationTokenSource();

            var tempFolder = CreateTempFolder();
            // The GUID name keeps concurrent or repeated builds from sharing a file in the one
            // temp folder.
            var fileName = Guid.NewGuid().ToString();

            var path = Path.Combine(tempFolder, fileName);

            this.WaitMessage = string.Format(Resources.CreateDataset1Format, collection.CollName);
            // The build runs on a pool thread to keep the UI responsive; ConfigureAwait(true)
            // resumes on the UI context, which the WaitMessage and dialog calls below require.
            var result = await Task.Run(() => this._datasetServices.Create(path, collection.CollID
                , isPublicData
                , maxImageRank
                , restrictionFilter
                , this._cancellationTokenSource.Token
                )).ConfigureAwait(true);

            // Deletes the partly built file on cancellation before giving up.
            if (this.IsCancelled)
            {
                if (File.Exists(path)) File.Delete(path);
                return false;
            }

            if (!result)
            {
                this._pageDialogService.ShowError(this._datasetServices.LastErrorMessage);
                return false;
            }

            // Null when the collection has no server record or its URL cannot be read; it is
            // passed on as is.
            var gardenUrl = await Task.Run(() => GetGardenUrl(collection.CollID)).ConfigureAwait(true);

            if (this.IsCancelled) return false;

            // Progress<T> captures the current synchronization context, so ProgressChanged is
            // raised on the UI thread that creates it here.
            var progress = new Progress<StorageProgress>();
            progress.ProgressChanged += this.Progress_ProgressChanged;

            this.WaitMessage = string.Format(Resources.CreateDataset2Format, collection.CollName, "0");

            // For example, 30 days gives now plus 30 days in UTC, while 0 gives DateTime.MaxValue.
            var endDate = daysAvailable == 0
                ? DateTime.MaxValue
                : DateTime.UtcNow.AddDays(daysAvailable);

            this._startingReport = true;
            this._collectionName = collection.CollName;

            // The cloud datasets are cleaned up only after a successful upload.
            var uploaded = await Task.Run(async () =>
            {
                var upload = await this._datasetServices.SendFileToCloudAsync(path
                    , datasetDescription
                    , isPublicData
                    , this._globalsService.PersInit
                    , endDate
                    , customerUuId
                    , collection.CollID
                    , progress
                    , this._cancellationTokenSource.Token, gardenUrl)
                    .ConfigureAwait(true);
                if (upload)
                {
                    await this._datasetServices.CleanupCloudDataSets().ConfigureAwait(true);
                }

                return upload;
            }).ConfigureAwait(true);

            // The local file is removed whether the upload succeeded or not.
            if (File.Exists(path)) File.Delete(path);
            return uploaded;
        }

        /// <summary>
        /// Same steps as CreateNewDatasetAsync, except that the build runs on the calling thread,
        /// cancellation is not checked between steps, and no cloud cleanup follows the upload.
        /// </summary>
        public async Task<bool> CreateNewDataSetBatchAsync(Collection collection
            , int daysAvailable
            , string customerUuId
            , bool isPublicData, string datasetDescription
            , int maxImageRank
            , PublishRestriction restrictionFilter)
        {
            this._cancellationTokenSource = new CancellationTokenSource();

            var tempFolder = CreateTempFolder();
            var fileName = Guid.NewGuid().ToString();

            var path = Path.Combine(tempFolder, fileName);

            this.WaitMessage = string.Format(Resources.CreateDataset1Format, collection.CollName);
            var result = this._datasetServices.Create(path, collection.CollID
                , isPublicData
                , maxImageRank
                , restrictionFilter
                , this._cancellationTokenSource.Token
                );

            if (!result)
            {
                this._pageDialogService.ShowError(this._datasetServices.LastErrorMessage);
                return false;
            }

            var gardenUrl = await Task.Run(() => GetGardenUrl(collection.CollID)).ConfigureAwait(true); 

            var progress = new Progress<StorageProgress>();
            progress.ProgressChanged += this.Progress_ProgressChanged;

            this.WaitMessage = string.Format(Resources.CreateDataset2Format, collection.CollName, "0");

            var endDate = daysAvailable == 0
                ? DateTime.MaxValue
                : DateTime.UtcNow.AddDays(daysAvailable);

            this._startingReport = true;
            this._collectionName = collection.CollName;

            var upload = await this._datasetServices.SendFileToCloudAsync(path
                    , datasetDescription
                    , isPublicData
                    , this._globalsService.PersInit
                    , endDate
                    , customerUuId
                    , collection.CollID
                    , progress
                    , this._cancellationTokenSource.Token, gardenUrl)
                .ConfigureAwait(true);
            if (File.Exists(path)) File.Delete(path);
            return upload;
        }

        private static string GetGardenUrl(int collectionId)
        {
            try
            {
                using (var repo = new CollExplRepo("SERVER"))
                {
                    var coll = repo.GetByCollID(collectionId);
                    if (coll != null)
                    {
                        var u = new Uri(coll.WSUrl);
                        return u.AbsoluteUri.Replace(u.AbsolutePath, "/");
                    }
                }
            }
            catch (UriFormatException)
            {
                // Each listed failure closes the SQLite connection and falls through to return
                // null.
                SqliteOrmLiteDialectProviderEx.Instance.CloseConnection();
            }
            catch (ArgumentException)
            {
                SqliteOrmLiteDialectProviderEx.Instance.CloseConnection();
            }
            catch (SqlException)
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
        /// The first report after arming stores BytesTransferred as the file size. Later reports
        /// show the integer percentage, bytes × 100 / size, and only when it is a multiple of 10.
        /// For example, with a size of 2,000,000, a report at 1,000,000 gives 50 and is shown,
        /// while one at 1,100,000 gives 55 and is skipped.
        /// </summary>
        private void Progress_ProgressChanged(object sender, StorageProgress e)
        {
            if (this._startingReport)
            {
                this._startingReport = false;
                this._fileSize = e.BytesTransferred;
            }
            else
            {
                if ((e.BytesTransferred * 100 / this._fileSize) % 10 != 0) return;
                this.WaitMessage = string.Format(Resources.CreateDataset2Format, this._collectionName, e.BytesTransferred * 100 / this._fileSize);
            }
        }

        /// <summary>
        /// A folder under local application data, created when missing; dataset files are built
        /// there.
        /// </summary>
        private static string CreateTempFolder()
        {
            var appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            appDataFolder = Path.Combine(appDataFolder, "IrisBGAppMan");

            if (!Directory.Exists(appDataFolder))
            {
                Directory.CreateDirectory(appDataFolder);
            }

            return appDataFolder;
        }

        /// <summary>
        /// Cancels the build or upload in progress; the null check covers the case where no build
        /// has started yet.
        /// </summary>
        protected override void CancelProcess()
        {
            base.CancelProcess();
            this._cancellationTokenSource?.Cancel();
        }

        public DelegateCommand DeleteDataSetCommand =>
            this._deleteDataSetCommand ?? (this._deleteDataSetCommand = new DelegateCommand(this.ExecuteDeleteDataSetCommand));

        /// <summary>
        /// After the user confirms, deletes the cloud dataset behind each selected row whose
        /// collection is known locally, then refreshes the list.
        /// </summary>
        private async void ExecuteDeleteDataSetCommand()
        {
            if (this.Datasets.Count(c => c.IsSelected) == 0)
            {
                this.ShowError(Resources.CloudDatasetAskUserToSelectItems);
                return;
            }

            // Declining the question leaves everything unchanged.
            if (!this._pageDialogService.AsQuestion(Resources.CloudDatasetsDeleteQuestion, Resources.ReadyForInboxDeleteTitle)) return;

            using (this.StartWaiting())
            {
                foreach (var dataset in this.Datasets.Where(c => c.IsSelected))
                {
                    this.WaitMessage = Resources.CloudDatasetDeleteFormat.Fmt(dataset.CollectionSite);

                    var col = this.Collections.FirstOrDefault(c => c.CollID == dataset.CollectionId);
                    if (col is null) continue;

                    // Identified by customer, collection ID and the row's file name.
                    await this._datasetServices.DeleteDatasetAsync(this._globalsService.CustomerId, col.CollID, dataset.FileName, this._globalsService.PersInit).ConfigureAwait(true);
                }
            }
            this.RefreshDatasetsCommand.Execute();
        }

        public string SearchString
        {
            get => this._searchString;
            set => this.SetProperty(ref this._searchString, value);
        }

        public DelegateCommand SearchCommand =>
            this._searchCommand ?? (this._searchCommand = new DelegateCommand(this.ExecuteSearchCommand));

        private void ExecuteSearchCommand()
        {
            this.FilterList();
        }

        /// <summary>
        /// Rebuilds Datasets as a new collection from the master list. Checks run in this order: no
        /// master list, empty search, the localized "not uploaded" and "uploaded" keywords, a
        /// string that parses as a date, and finally a substring match.
        /// </summary>
        private void FilterList()
        {
            if (this._allDatasets == null)
            {
                this.Datasets = new ObservableCollection<CloudDataset>();
                return;
            }

            if (string.IsNullOrEmpty(this.SearchString))
            {
                this.Datasets = new ObservableCollection<CloudDataset>(this._allDatasets);
                return;
            }
            // Upper-casing both sides makes the keyword and substring matches case-insensitive.
            var searchStringUpper = this.SearchString.ToUpper();
            if (searchStringUpper == Resources.NotUploaded.ToUpper())
            {
                this.Datasets = new ObservableCollection<CloudDataset>(
                        this._allDatasets.Where(c => c.UploadedBy == null));
                return;
            }

            if (searchStringUpper == Resources.Uploaded.ToUpper())
            {
                this.Datasets = new ObservableCollection<CloudDataset>(
                        this._allDatasets.Where(c => c.UploadedBy != null));
                return;
            }

            // The string is parsed with the current culture, and rows match on the same calendar
            // day of UploadedDate, ignoring the time; rows without an upload date never match.
            if (DateTime.TryParse(searchStringUpper, out var date))
            {
                this.Datasets = new ObservableCollection<CloudDataset>(
                this._allDatasets.Where(c =>
                    c.UploadedDate.HasValue
                    && c.UploadedDate.Value.Day == date.Day
                    && c.UploadedDate.Value.Month == date.Month
                    && c.UploadedDate.Value.Year == date.Year));
                return;
            }

            // Matches the site name or the uploader, so blank rows for collections that were never
            // uploaded can only match by site name.
            System.Collections.Generic.IEnumerable<CloudDataset> coll = this._allDatasets.Where(c =>
                c.CollectionSite.ToUpper().Contains(searchStringUpper)
                || (c.UploadedBy != null && c.UploadedBy.ToUpper().Contains(searchStringUpper)));

            this.Datasets = new ObservableCollection<CloudDataset>(coll);
        }

        public DelegateCommand ClearSearchCommand =>
            this._clearSearchCommand ?? (this._clearSearchCommand = new DelegateCommand(this.ExecuteClearSearchCommand));

        /// <summary>
        /// Clearing the text alone would not refilter, because filtering happens only through
        /// FilterList.
        /// </summary>
        private void ExecuteClearSearchCommand()
        {
            this.SearchString = string.Empty;
            this.FilterList();
        }

        public DelegateCommand ExportDataSetCommand =>
            this._exportDataSetCommand ?? (this._exportDataSetCommand = new DelegateCommand(this.ExecuteExportDataSetCommand));

        /// <summary>
        /// Builds a local private .db3 for each selected row, then asks for a target folder that
        /// defaults to the desktop and moves the files there, renaming any that would clash.
        /// </summary>
        private async void ExecuteExportDataSetCommand()
        {
            if (this.Datasets.None(c => c.IsSelected))
            {
                this.ShowError(Resources.CloudDatasetAskUserToSelectItems);
                return;
            }

            var localFileList = new List<string>();

            try
            {
                using (this.StartWaiting(Resources.CloudDatasetUpdatingUser))
                {
                    // Create the databases
                    foreach (var dataset in this.Datasets.Where(c => c.IsSelected))
                    {
                        this.WaitMessage = Resources.CloudDatasetProcessingFormat.Fmt(dataset.CollectionSite);
                        var col = this.Collections.FirstOrDefault(c => c.CollID == dataset.CollectionId);
                        if (col == null) continue;

                        // Export uses private data, maxImageRank 1 and the ChecksPassed
                        // restriction, whatever the dialog options of an upload might be.
                        var localFile = await this.CreateDatasetAsync(col, false, 1, PublishRestriction.ChecksPassed);

                        // An empty path means the build failed, so that row is skipped.
                        if (!string.IsNullOrEmpty(localFile))
                        {
                            localFileList.Add(localFile);
                        }

                    }
                }
            }
            catch (LocalDatabaseException e)
            {
                this._loggingService.Error(e, "ExecuteExportDataSetCommand failed");
                this._pageDialogService.ShowError(Resources.DatabaseError);
                return;
            }

            // If nothing was built, no folder is asked for.
            if (localFileList.None()) return;

            var exportFolder = this._pageDialogService.SelectExportFolder(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));

            if (string.IsNullOrEmpty(exportFolder)) return;

            foreach (var tempPath in localFileList)
            {
                try
                {
                    var fileName = Path.GetFileName(tempPath);
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        var path = Path.Combine(exportFolder, fileName);

                        // A clash appends the current local time, so "Garden.db3" becomes
                        // "Garden-<time>.db3".
                        if (File.Exists(path))
                        {
                            var baseName = Path.GetFileNameWithoutExtension(path);
                            baseName += $"-{DateTime.Now:yyyy-dd-M-HH-mm-ss}";

                            path = Path.Combine(exportFolder, baseName + Path.GetExtension(path));
                        }

                        // Moving removes the temp copy. An IOException on one file is shown, and
                        // the loop continues with the rest.
                        File.Move(tempPath, path);
                    }
                }
                catch (IOException ioEx)
                {
                    this._pageDialogService.ShowError(ioEx);
                }
            }
        }

        /// <summary>
        /// Builds the database at a temp path named after the collection and returns that path, or
        /// an empty string when Create reports failure.
        /// </summary>
        private async Task<string> CreateDatasetAsync(Collection collection
            , bool isPublicData, int maxImageRank, PublishRestriction restrictionFilter)
        {
            this._cancellationTokenSource = new CancellationTokenSource();

            var tempFolder = CreateTempFolder();
            var fileName = collection.CollName + ".db3";
            // Replaces each character that is invalid in file names with '-', so "North/South"
            // becomes "North-South.db3".
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c, '-');
            }
 
            var path = Path.Combine(tempFolder, fileName);

            this.WaitMessage = string.Format(Resources.CreateDataset1Format, collection.CollName);
            var result = await Task.Run(() => this._datasetServices.Create(path, collection.CollID
                , isPublicData
                , maxImageRank
                , restrictionFilter
                , this._cancellationTokenSource.Token
                ));

            if (!result)
            {
                return string.Empty;
            }

            return path;
        }
    }
}
