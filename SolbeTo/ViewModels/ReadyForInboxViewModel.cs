/*
 * Shows handheld uploads waiting to go to the inbox (or already processed), and lets the user send
 * them, delete them, export them to CSV, or review failed jobs. Refresh fetches upload records and
 * users together, fills in display names from users and collections, and keeps them in
 * _allRecords; Search then filters that cache into UploadedRecords. Sync and export download each
 * selected upload to a temporary file, process it, and delete it in a finally block. Sending goes
 * either through an in-process PostSession against SQL Server or through an external sync process,
 * depending on a setting. One CancellationTokenSource per run lets CancelProcess stop whichever
 * run started last.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using SolbeTo.Internal;
using SolbeTo.Messages;
using SolbeTo.Properties;
using SolbeTo.Services;
using LorreLio.BusinessLayer.Post;
using LorreLio.BusinessLayer.Services;
using TellaZo.DataLayer.Model;
using LorreLio.Repositories;
using Microsoft.WindowsAzure.Storage;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ServiceStack.OrmLite;

namespace SolbeTo.ViewModels
{
    public class ReadyForInboxViewModel : SearchableBaseViewModel, INavigationAware
    {
        private readonly ISyncService _syncService;
        private readonly IDownloadHandHeldUploadsService _downloadHandHeldUploadsService;
        private readonly IUsersService _usersService;
        private readonly IPageDialogService _pageDialogService;
        private readonly ILoggingService _loggingService;
        private readonly IGlobalsService _globalsService;
        private readonly IExportToCsvService _exportToCsvService;
        private readonly IDatasetServices _datasetServices;

        /// <summary>
        /// Cache of every record from the last refresh, newest first and already given display
        /// names; null until the first refresh, which OnNavigatedTo uses to decide whether to load.
        /// </summary>
        private List<UploadRecord> _allRecords;

        /// <summary>
        /// The filtered view bound to the grid, rebuilt from _allRecords by Search rather than
        /// edited in place.
        /// </summary>
        private ObservableCollection<UploadRecord> _uploadedRecords;

        private bool _selectAll;
        private UploadRecord _selectedRow;

        /// <summary>
        /// Replaced at the start of every sync or export run, so CancelProcess cancels only the run
        /// started most recently.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        private string _showJobListButtonLabel;

        /// <summary>
        /// Starts empty so bindings and the Search filter never see null before the first job load.
        /// </summary>
        private List<JobListItem> _jobList = new List<JobListItem>();
        private List<ChangeStatusViewModel> _status;
        private ChangeStatusViewModel _statusFilter;

        /// <summary>
        /// Exactly one of these three flags is meant to be true at a time; they pick which list the
        /// view shows.
        /// </summary>
        private bool _showReadyList;
        private bool _showProcessedList;
        private bool _showJobList;

        /// <summary>
        /// Subscribes to the wait, stop-wait and inbox-error events, then starts on the Ready
        /// filter with the ready list visible.
        /// </summary>
        public ReadyForInboxViewModel(
            ISyncService syncService,
            IDownloadHandHeldUploadsService downloadHandHeldUploadsService,
            IEventAggregator eventAggregator,
            IUsersService usersService, IPageDialogService pageDialogService, ILoggingService loggingService, IGlobalsService globalsService, IExportToCsvService exportToCsvService, IDatasetServices datasetServices)
        {
            _syncService = syncService;
            _downloadHandHeldUploadsService = downloadHandHeldUploadsService;
            _usersService = usersService;
            _pageDialogService = pageDialogService;
            _loggingService = loggingService;
            _globalsService = globalsService;
            _exportToCsvService = exportToCsvService;
            _datasetServices = datasetServices;
            eventAggregator.GetEvent<StartWaitingEvent>().Subscribe(m => StartWaiting(m));
            eventAggregator.GetEvent<StopWaitingEvent>().Subscribe(StopWaiting);
            eventAggregator.GetEvent<LoadInboxErrorsEvent>().Subscribe(LoadInboxErrorsEventHandler);

            _showJobListButtonLabel = Properties.Resources.ShowJobStatus;

            Status = new List<ChangeStatusViewModel>
            {
                new ChangeStatusViewModel {Status = ChangeStatusViewModel.Ready, Name = Properties.Resources.Ready},
                new ChangeStatusViewModel {Status = ChangeStatusViewModel.Processed, Name = Properties.Resources.Processed}
            };

            // Writes the field rather than the StatusFilter property, so construction does not run
            // the setter and start a refresh.
            _statusFilter = Status.First();

            ShowJobList = false;
            ShowReadyList = true;
            ShowProcessedList = false;
        }

        public ObservableCollection<UploadRecord> UploadedRecords
        {
            get => _uploadedRecords;
            set => SetProperty(ref _uploadedRecords, value);
        }

        public bool SelectAll
        {
            get => _selectAll;
            // Pushes the value onto every record currently in UploadedRecords, even when the value
            // is unchanged; records filtered out by Search are not touched.
            set
            {
                SetProperty(ref _selectAll, value);
                if (UploadedRecords != null)
                {
                    foreach (var record in UploadedRecords)
                    {
                        record.IsSelected = value;
                    }
                }
            }
        }

        public UploadRecord SelectedRow
        {
            get => _selectedRow;
            set => SetProperty(ref _selectedRow, value);
        }

        public string ShowJobListButtonLabel
        {
            get => _showJobListButtonLabel;
            set => SetProperty(ref _showJobListButtonLabel, value);
        }

        public List<JobListItem> JobList
        {
            get => _jobList;
            set => SetProperty(ref _jobList, value);
        }

        public List<ChangeStatusViewModel> Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public ChangeStatusViewModel StatusFilter
        {
            get => _statusFilter;
            // Choosing Ready or Processed sets the visibility flags before refreshing, because
            // ShowProcessedList is passed to GetAvailableFileList and decides which records the
            // server returns.
            set
            {
                SetProperty(ref _statusFilter, value);

                if (_statusFilter.Status == ChangeStatusViewModel.Ready)
                {
                    ShowReadyList = true;
                    ShowProcessedList = false;
                    ShowJobList = false;

                    if (RefreshUploadsListCommand.CanExecute())
                    {
                        RefreshUploadsListCommand.Execute();
                    }
                }
                else if (_statusFilter.Status == ChangeStatusViewModel.Processed)
                {
                    ShowReadyList = false;
                    ShowProcessedList = true;
                    ShowJobList = false;

                    if (RefreshUploadsListCommand.CanExecute())
                    {
                        RefreshUploadsListCommand.Execute();
                    }
                }
            }
        }

        public bool ShowReadyList
        {
            get => _showReadyList;
            set => SetProperty(ref _showReadyList, value);
        }

        public bool ShowProcessedList
        {
            get => _showProcessedList;
            set => SetProperty(ref _showProcessedList, value);
        }

        public bool ShowJobList
        {
            get => _showJobList;
            set => SetProperty(ref _showJobList, value);
        }

        #region RefreshUploadsList Command

        private DelegateCommand _refreshUploadsListCommand;
        public DelegateCommand RefreshUploadsListCommand =>
            _refreshUploadsListCommand ?? (_refreshUploadsListCommand = new DelegateCommand(ExecuteRefreshUploadsListCommand));

        /// <summary>
        /// Loads the records for the current filter under a wait indicator and rebuilds the visible
        /// list; any failure is logged and shown as an error rather than thrown, since the method
        /// is async void.
        /// </summary>
        private async void ExecuteRefreshUploadsListCommand()
        {
            _loggingService.Info("ExecuteRefreshUploadsListCommand start");

            DismissError();
            // Leaves the job list first, so the refreshed upload records are the list actually on
            // screen.
            HideJobsList();

            try
            {
                using (StartWaiting(Properties.Resources.DownloadingChangeList))
                {
                    // Both requests start before either is awaited, so the record download and the
                    // user lookup run at the same time.
                    var getUploadRecords = _downloadHandHeldUploadsService.GetAvailableFileList(null, ShowProcessedList);
                    var getUsersTask = _usersService.GetAllUsersAsync();

                    await Task.WhenAll(getUploadRecords, getUsersTask);

                    _allRecords = getUploadRecords.Result
                        .OrderByDescending(r => r.UploadedDateTime)
                        .ToList();

                    var users = getUsersTask.Result;

                    var collections = (await GetAllCollections()).ToList();

                    foreach (var record in _allRecords)
                    {
                        // Full names are matched by PersInit against the record's ModInit; a
                        // record with no matching user keeps its ModInit as the display name.
                        var user = users
                            .FirstOrDefault(u => u.PersInit == record.ModInit);

                        record.ModInitFullName = user == null ? record.ModInit : user.FullName;

                        var collection = collections
                            .FirstOrDefault(c => c.CollID == record.CollectionId);

                        // A record whose collection is missing keeps whatever CollectionName it
                        // already had.
                        if (collection != null)
                        {
                            record.CollectionName = collection.CollName;
                        }
                    }

                    // Runs only after every record has its full name and collection name, since
                    // the Search override filters on those fields.
                    SearchCommand.Execute();
                    // Clears any ticks on the newly built list so that a later sync or export
                    // starts with no selection.
                    SelectAll = false;

                    _loggingService.Info("ExecuteRefreshUploadsListCommand done");
                }
            }
            catch (Exception ex)
            {
                _loggingService.Error(ex, "ExecuteRefreshUploadsListCommand failed");
                ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Same result as the refresh command but without a wait indicator or error handling, and
        /// with the two fetches awaited one after the other; exceptions reach the caller.
        /// </summary>
        public async Task RefreshUploadsListBatch()
        {
            _loggingService.Info("ExecuteRefreshUploadsListCommand start");

            _allRecords = await _downloadHandHeldUploadsService.GetAvailableFileList(null, ShowProcessedList);

            var users = await _usersService.GetAllUsersAsync();

            _allRecords = _allRecords.OrderByDescending(r => r.UploadedDateTime).ToList();

            var collections = (await GetAllCollections()).ToList();

            foreach (var record in _allRecords)
            {
                var user = users
                    .FirstOrDefault(u => u.PersInit == record.ModInit);

                record.ModInitFullName = user == null ? record.ModInit : user.FullName;

                var collection = collections
                    .FirstOrDefault(c => c.CollID == record.CollectionId);

                if (collection != null)
                {
                    record.CollectionName = collection.CollName;
                }
            }

            SearchCommand.Execute();
            SelectAll = false;

            _loggingService.Info("ExecuteRefreshUploadsListCommand done");
        }

        /// <summary>
        /// Opens a repository on the "SERVER" connection; awaiting inside the using block keeps the
        /// repository alive until the fetch has finished.
        /// </summary>
        private async Task<IEnumerable<Collection>> GetAllCollections()
        {
            using (var repo = new CollectionRepo("SERVER"))
            {
                return await repo.FetchAllAsync();
            }
        }

        #endregion

        /// <summary>
        /// Set by a successful send: from PostSession.GetLastJobId on the verbose path, or from the
        /// external process's exit code on the default path.
        /// </summary>
        public int JobId { get; set; }

        #region Sync Command

        private DelegateCommand _syncCommand;
        public DelegateCommand SyncCommand =>
            _syncCommand ?? (_syncCommand = new DelegateCommand(ExecuteSyncCommand));

        /// <summary>
        /// Command entry point; the work lives in ExecuteSyncBatch so it can also be awaited
        /// directly.
        /// </summary>
        public async void ExecuteSyncCommand()
        {
            await ExecuteSyncBatch();
        }

        /// <summary>
        /// Sends each selected upload to the inbox in order, then marks it as synced. The outer
        /// finally unhooks progress and refreshes the list on every exit, including the
        /// no-selection and declined-confirmation returns.
        /// </summary>
        public async Task ExecuteSyncBatch()
        {
            BeforeStartProcess();

            var progress = new Progress<long>();

            // The handler is removed again in the outer finally, so repeated runs do not stack
            // handlers on a Progress instance.
            progress.ProgressChanged += ProgressChangedHandler;

            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                var selection = UploadedRecords.Where(r => r.IsSelected).ToList();

                if (selection.None())
                {
                    ShowError(Resources.SelectAtLeastOneItemErrorMessage);
                    return;
                }

                // A non-empty SyncedBy means the record has been sent before, so the user must
                // confirm sending it again.
                if (selection.Any(c => !string.IsNullOrEmpty(c.SyncedBy)))
                {
                    // show confirmation
                    var syncedConfirmation = _pageDialogService.AsQuestion(
                        Resources.ResendProcessedToInbox,
                        Resources.ResendProcessedToInboxTitle);

                    if (!syncedConfirmation)
                    {
                        return;
                    }
                }

                // The wait message starts at 0 and is then updated by ProgressChangedHandler while
                // each file downloads.
                using (StartWaiting(string.Format(Resources.DownloadInboxFile, 0)))
                {
                    foreach (var upload in selection)
                    {
                        var downloadedFile = string.Empty;

                        try
                        {
                            // download file
                            downloadedFile = await _downloadHandHeldUploadsService.Download(
                                upload,
                                progress,
                                _cancellationTokenSource.Token);

                            if (string.IsNullOrEmpty(downloadedFile))
                            {
                                // An empty path ends the whole batch, so the uploads after this
                                // one are not sent.
                                return;
                            }

                            var collectionId = await SyncUpload(downloadedFile);

                            // A collection id of 0 is SyncUpload's failure value; the batch stops,
                            // and this upload is left unmarked so it stays in the ready list.
                            if (collectionId == 0)
                            {
                                return;
                            }

                            // mark as synched
                            await _downloadHandHeldUploadsService.SetStatusToSynced(upload, collectionId);
                        }
                        catch (StorageException)
                        {
                            // The file is missing from storage; the error is shown and the loop
                            // goes on to the next upload.
                            ShowError(Resources.DeletedChangeFileMessage);
                        }
                        catch (TaskCanceledException)
                        {
                            // Cancellation and network failures end the batch at once; the finally
                            // blocks still delete the temporary file and refresh the list.
                            return;
                        }
                        catch (System.Net.WebException)
                        {
                            return;
                        }
                        finally
                        {
                            // Runs on success, failure and cancellation alike, so no downloaded
                            // upload is left on disk.
                            if (!string.IsNullOrEmpty(downloadedFile) && System.IO.File.Exists(downloadedFile))
                            {
                                System.IO.File.Delete(downloadedFile);
                            }
                        }
                    }
                }
            }
            finally
            {
                progress.ProgressChanged -= ProgressChangedHandler;

                RefreshUploadsListCommand.Execute();
            }
        }

        /// <summary>
        /// Updates the wait text only when the value is a multiple of 10: for example 37 is skipped
        /// and 40 shows, which reduces how often the UI redraws.
        /// </summary>
        private void ProgressChangedHandler(object sender, long value)
        {
            if (value % 10 != 0)
            {
                return;
            }

            WaitMessage = string.Format(Resources.DownloadInboxFile, value);
        }

        /// <summary>
        /// Sends one downloaded file and returns its collection id, or 0 when anything fails or is
        /// cancelled. The verbose setting chooses an in-process PostSession on a worker thread;
        /// otherwise the external process runs synchronously on the calling thread.
        /// </summary>
        private Task<int> SyncUpload(string path)
        {
            // Passed to PostSession.Load and Post as their status callback, and also used directly
            // here to show the sending message.
            void UpdateMessage(string message)
            {
                Dispatcher.CurrentDispatcher.Invoke(new Action<string>(m => WaitMessage = m), message);
            }

            UpdateMessage(Resources.SendingToInbox);

            try
            {
                if (Settings.Default.VerboseInboxProcessingStatus)
                {
                    // Prepares the database settings whose connection string the worker task reads
                    // below.
                    Corema.Data.Rules.DbConfig.InitDbConn();

                    return Task.Run(() =>
                    {
                        using (var db = new OrmLiteConnectionFactory(Corema.Data.Rules.DbConfig.DbSettings.ConnString, SqlServerDialect.Provider).Open())
                        {
                            var postSession = new PostSession(db, _loggingService);

                            var version = _datasetServices.GetDatabaseVersion(path);
                            // When Load returns false, Post is skipped and the method returns 0.
                            if (postSession.Load(path, UpdateMessage, version, _cancellationTokenSource.Token))
                            {
                                // Load reports its own steps through UpdateMessage, so the sending
                                // message is shown again before Post starts.
                                UpdateMessage(Resources.SendingToInbox);

                                if (!postSession.Post(_globalsService.PersInit, UpdateMessage, _cancellationTokenSource.Token))
                                {
                                    return 0;
                                }
                            }
                            else
                            {
                                return 0;
                            }

                            // Read from the session after a successful Post, so JobId changes only
                            // when both Load and Post succeeded.
                            JobId = postSession.GetLastJobId();

                            return postSession.CollectionId;
                        }
                    });
                }

                // The default path treats a false result as failure and returns 0 without asking
                // the sync service for a collection id.
                if (!DefaultSync(path))
                {
                    return Task.FromResult(0);
                }

                return Task.FromResult(_syncService.GetCollectionId(path));
            }
            catch (TaskCanceledException)
            {
                // Only a cancellation thrown while this method runs lands here; it is logged and
                // the method falls through to return 0.
                _loggingService.Info("SyncUpload cancelled by user");
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Runs the external sync program for one file and reports success; its exit code doubles
        /// as the job id. When batch processing is on and no user name is set yet, credentials are
        /// first decrypted from settings into the static GlobalsService fields, so this happens
        /// once per process.
        /// </summary>
        private bool DefaultSync(string path)
        {
            if (Settings.Default.BatchProcEnabled &&
                string.IsNullOrEmpty(GlobalsService.UserName))
            {
                GlobalsService.UserName = SecureIt.DecryptString(Settings.Default.BatchProcessingToken1);
                GlobalsService.Password = SecureIt.DecryptString(Settings.Default.BatchProcessingToken2);
            }

            // The process runs hidden, without the shell, with standard input and output
            // redirected so the password can be written in and the log output read back.
            var proc = new System.Diagnostics.Process
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    CreateNoWindow = true,
                    FileName = "IrisMobileSync.exe",
                    Arguments =
                        $"SYNCH {QuoteArgument(path)} {QuoteArgument(GlobalsService.UserName)}"
                }
            };

            proc.Start();
            // The password goes through standard input, where other processes cannot read it as
            // they can the command line.
            proc.StandardInput.WriteLine(GlobalsService.Password);
            // Closing input signals end of input to the child after the password line.
            proc.StandardInput.Close();

            // Output is read to the end before WaitForExit; waiting first could block forever once
            // the child filled the output pipe buffer.
            var result = proc.StandardOutput.ReadToEnd();

            proc.WaitForExit();

            _loggingService.Info("Output from shelling the synch" + result);
            _loggingService.Info("ExitCode: " + proc.ExitCode);

            // Exit code 0 is treated as failure and reported with a dialog; any other code is
            // stored as the JobId, so exit code 1234 gives JobId 1234 and a true result.
            if (proc.ExitCode == 0)
            {
                _pageDialogService.Show(Resources.SendToInboxError, Resources.SendToInboxErrorTitle);
                return false;
            }

            JobId = proc.ExitCode;
            _loggingService.Info("JobId: " + JobId);
            return true;
        }

        /// <summary>
        /// Quotes one command-line argument for the standard Windows parsing rules: backslashes
        /// before a quote are doubled and the quote is escaped, and trailing backslashes are
        /// doubled so they do not escape the closing quote. For example a\"b becomes "a\\\"b",
        /// C:\dir\ becomes "C:\dir\\", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var builder = new System.Text.StringBuilder("\"");
            var backslashes = 0;

            // Backslashes are only counted here, because how many to write depends on the
            // character that follows them.
            foreach (var ch in value ?? string.Empty)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }

                // Before a quote the count becomes 2n+1 (one backslash gives three); before any
                // other character the backslashes are written unchanged.
                builder.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                builder.Append(ch);
                backslashes = 0;
            }

            // Trailing backslashes are doubled because the closing quote comes right after them.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        #endregion

        /// <summary>
        /// Lets the base class do its own cancel handling, then cancels the token that the current
        /// sync or export passes to downloads and to PostSession.
        /// </summary>
        protected override void CancelProcess()
        {
            base.CancelProcess();

            _cancellationTokenSource?.Cancel();
        }

        #region DeleteRecord Command

        private DelegateCommand _deleteRecordCommand;

        public DelegateCommand DeleteRecordCommand =>
            _deleteRecordCommand ?? (_deleteRecordCommand = new DelegateCommand(ExecuteDeleteRecordCommand));

        /// <summary>
        /// Deletes every selected record after a confirmation, one after another, then refreshes
        /// the list; with nothing selected it shows the select-at-least-one error instead.
        /// </summary>
        private async void ExecuteDeleteRecordCommand()
        {
            var selection = UploadedRecords.Where(r => r.IsSelected).ToList();

            if (selection.Any())
            {
                //show confirmation
                var confirmation =
                    _pageDialogService.AsQuestion(
                        Resources.ReadyForInboxDeleteQuestion, Resources.ApplicationTitle);
                if (!confirmation)
                {
                    return;
                }

                // Each delete is awaited before the next starts, so the files are removed in
                // selection order.
                foreach (var record in selection)
                {
                    // delete
                    await Task.Run(async () =>
                        await _downloadHandHeldUploadsService.DeleteFile(record.CollectionId, record.RecordUuid));
                }

                // refresh uploads list (run in background)
                await Task.Run(() => RefreshUploadsListCommand.Execute());
            }
            else
            {
                ShowError(Resources.SelectAtLeastOneItemErrorMessage);
            }
        }

        #endregion

        #region LoadFromFile Command

        private DelegateCommand _loadFromFileCommand;

        public DelegateCommand LoadFromFileCommand =>
            _loadFromFileCommand ?? (_loadFromFileCommand = new DelegateCommand(ExecuteLoadFromFileCommand));

        /// <summary>
        /// Sends a file picked from disk with the same SyncUpload logic; the resulting collection
        /// id is discarded, and no upload record is marked synced because none is involved.
        /// </summary>
        private async void ExecuteLoadFromFileCommand()
        {
            var selection = this._pageDialogService.SelectInboxFile();
            if (string.IsNullOrEmpty(selection))
            {
                return;
            }

            try
            {
                await SyncUpload(selection);
            }
            catch (Exception ex)
            {
                _loggingService.Error(ex, "ExecuteLoadFromFileCommand failed");
                ShowError(ex.Message);
            }
        }

        #endregion

        #region INavigationAware

        /// <summary>
        /// A return visit while the job list is open reloads the jobs. Upload records are loaded
        /// only on the first visit, when _allRecords is still null; later visits keep the cached
        /// list until a refresh.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (ShowJobList)
            {
                ExecuteShowJobsCommand();
            }

            if (_allRecords == null)
            {
                await Task.Run(() => RefreshUploadsListCommand.Execute());
            }
        }

        /// <summary>
        /// Always true, so Prism reuses this instance for every navigation to the view and the
        /// cached records and filter survive.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion

        /// <summary>
        /// Filters whichever list is visible. In upload mode it starts again from _allRecords each
        /// time; in job mode it filters the JobList already shown, so a second search narrows the
        /// first result, and clearing the search string reloads the jobs from the server.
        /// </summary>
        protected override void Search()
        {
            if (ShowJobList)
            {
                if (string.IsNullOrEmpty(SearchString))
                {
                    // Reloading in the background returns the full job list after a filtered
                    // search.
                    Task.Run(async () => await LoadJobList());

                    return;
                }

                // The needle is upper-cased once here because IsContaining upper-cases only the
                // value it searches in.
                var searchStringUpper = SearchString.ToUpper();

                var filtered = JobList.Where(u => (IsContaining(u.CollectionName, searchStringUpper)) ||
                                                  (IsContaining(u.SourceName, searchStringUpper)) ||
                                                  (IsContaining(u.StatusInfo, searchStringUpper)));
                JobList = new List<JobListItem>(filtered);
            }
            else
            {
                if (string.IsNullOrEmpty(SearchString))
                {
                    UploadedRecords = new ObservableCollection<UploadRecord>(_allRecords ?? new List<UploadRecord>());
                    return;
                }

                var searchStringUpper = SearchString.ToUpper();

                // Full name and collection name match on a substring, but ModInit must match in
                // full: search "JD" matches ModInit "jd" but not "jdx".
                var filtered = (_allRecords ?? new List<UploadRecord>()).Where(u =>
                    (IsContaining(u.ModInitFullName, searchStringUpper)) ||
                    (u.ModInit.ToUpper() == searchStringUpper) ||
                    (IsContaining(u.CollectionName, searchStringUpper)));

                UploadedRecords = new ObservableCollection<UploadRecord>(filtered);
            }
        }

        /// <summary>
        /// Case-insensitive only because callers pass an already upper-cased needle; an empty or
        /// null value never matches. For example ("Herbarium", "BAR") compares "HERBARIUM" with
        /// "BAR" and returns true.
        /// </summary>
        internal static bool IsContaining(string value, string contains)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return value.ToUpper().Contains(contains);
        }

        /// <summary>
        /// Raised through the event aggregator, so other screens can open the job list here.
        /// </summary>
        private void LoadInboxErrorsEventHandler()
        {
            ExecuteShowJobsCommand();
        }

        #region ShowJobs Command

        private DelegateCommand _showJobsCommand;

        public DelegateCommand ShowJobsCommand =>
            _showJobsCommand ?? (_showJobsCommand = new DelegateCommand(ExecuteShowJobsCommand));

        /// <summary>
        /// The label is computed from ShowJobList before it is set to true: from the ready or
        /// processed list it becomes ShowInbox, and if the job list is already open it becomes
        /// ShowJobStatus. In both cases the job list is then shown and reloaded.
        /// </summary>
        private async void ExecuteShowJobsCommand()
        {
            ShowJobListButtonLabel = ShowJobList ? Resources.ShowJobStatus : Resources.ShowInbox;
            ShowJobList = true;
            ShowReadyList = false;
            ShowProcessedList = false;

            await LoadJobList();
        }

        /// <summary>
        /// Does nothing unless the job list is open; it then returns to the ready list without
        /// changing ShowProcessedList.
        /// </summary>
        private void HideJobsList()
        {
            if (!ShowJobList)
            {
                return;
            }

            ShowJobList = false;
            ShowReadyList = true;
        }

        /// <summary>
        /// Builds the job list from the repository's FetchLast1000Async result, keeping only jobs
        /// whose ExJobStatus is 2 or 4, each given its collection name, or null when no collection
        /// matches. On failure the error is only logged and the previous JobList stays.
        /// </summary>
        private async Task LoadJobList()
        {
            try
            {
                var collections = (await GetAllCollections()).ToList();
                var jobList = new List<JobListItem>();
                using (var repo = new ExJobRepo("SERVER"))
                {
                    var jobsWithErrors =
                        (await repo.FetchLast1000Async()).Where(j => j.ExJobStatus == 2 || j.ExJobStatus == 4);
                    foreach (var jobWithErrors in jobsWithErrors)
                    {
                        jobList.Add(new JobListItem
                        {
                            JobId = jobWithErrors.JobID,
                            SourceName = jobWithErrors.SourceName,
                            StatusInfo = jobWithErrors.StatusInfo,
                            JobListModDate = jobWithErrors.ModDate,
                            CollectionName = collections
                                .Where(c => c.CollID == jobWithErrors.CollID)
                                .Select(c => c.CollName)
                                .FirstOrDefault()
                        });
                    }
                }

                // Assigned in one step after the loop, so the binding sees one complete new list
                // instead of partial updates.
                JobList = jobList;
            }
            catch (Exception ex)
            {
                _loggingService.Error(ex, Properties.Resources.JobListErrorLoading);
            }
        }

        #endregion

        #region ExportToCsv Command

        private DelegateCommand _exportToCsvCommand;

        public DelegateCommand ExportToCsvCommand =>
            _exportToCsvCommand ?? (_exportToCsvCommand = new DelegateCommand(ExecuteExportToCsvCommand));

        /// <summary>
        /// Exports chosen parts of each selected upload to CSV files in a folder the user picks,
        /// then shows a summary. The order is: export options dialog, folder choice, which is saved
        /// in settings, then the selection check, so a folder is remembered even when nothing is
        /// selected.
        /// </summary>
        private async void ExecuteExportToCsvCommand()
        {
            var progress = new Progress<long>();

            progress.ProgressChanged += ProgressChangedHandler;

            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                // The tuple flags choose which of the four exports run; the last element is
                // ignored.
                var (ok, accessions, items, images, tasks, _) = _pageDialogService.ShowExportToCsvDialog();

                if (!ok)
                {
                    return;
                }

                // Falls back to the user's Personal folder when no export folder has been saved
                // yet.
                var defaultLocation = string.IsNullOrEmpty(Settings.Default.ExportCsvFolder)
                    ? Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                    : Settings.Default.ExportCsvFolder;

                var folder = _pageDialogService.SelectExportFolder(defaultLocation);

                if (!string.IsNullOrEmpty(folder))
                {
                    Settings.Default.ExportCsvFolder = folder;
                    Settings.Default.Save();

                    var selection = UploadedRecords.Where(r => r.IsSelected).ToList();

                    if (selection.None())
                    {
                        ShowError(Resources.SelectAtLeastOneItemErrorMessage);
                        return;
                    }

                    // All downloads share one wait indicator, whose text ProgressChangedHandler
                    // updates.
                    using (StartWaiting(string.Format(Resources.DownloadInboxFile, 0)))
                    {
                        // errors lives outside the loop, so each upload's dialog and summary
                        // section also repeat errors from earlier uploads.
                        var errors = new List<string>();
                        var summary = new System.Text.StringBuilder();

                        foreach (var upload in selection)
                        {
                            var downloadedFile = string.Empty;

                            try
                            {
                                _loggingService.Info("Export to CSV download file");
                                // download file
                                downloadedFile = await _downloadHandHeldUploadsService.Download(
                                    upload,
                                    progress,
                                    _cancellationTokenSource.Token);

                                if (string.IsNullOrEmpty(downloadedFile))
                                {
                                    // An empty download path ends the whole export without showing
                                    // the summary.
                                    return;
                                }

                                summary.AppendLine(string.Format(Resources.ExportToCsvSummaryFormat01,
                                    upload.CollectionName, upload.ModInitFullName, upload.UploadedDateTime));
                                summary.AppendLine();

                                if (accessions)
                                {
                                    _loggingService.Info("Export accessions for " + upload.RecordUuid);
                                    var exported = _exportToCsvService.WriteAccessionsToCsv(downloadedFile,
                                        System.IO.Path.Combine(folder,
                                            $"Accessions_{upload.UploadedDateTime:yyyy-MM-dd-HH-mm}.csv"), WhatToExport.All, upload.CollectionId);
                                    // A negative count marks a failed export; its message is
                                    // collected only when the service set LastError, and the
                                    // negative count still goes into the summary.
                                    if (exported < 0 && !string.IsNullOrEmpty(_exportToCsvService.LastError))
                                    {
                                        errors.Add(_exportToCsvService.LastError);
                                    }
                                    
                                    _loggingService.Info($"Exported {exported} accessions for {upload.RecordUuid}");
                                    summary.AppendLine(string.Format(Resources.ExportToCsvSummaryFormat02, exported));
                                }

                                if (items)
                                {
                                    _loggingService.Info("Export items for " + upload.RecordUuid);
                                    var exported = _exportToCsvService.WriteItemsToCsv(downloadedFile,
                                        System.IO.Path.Combine(folder,
                                            $"Items_{upload.UploadedDateTime:yyyy-MM-dd-HH-mm}.csv"), WhatToExport.All, upload.CollectionId);
                                    if (exported < 0 && !string.IsNullOrEmpty(_exportToCsvService.LastError))
                                    {
                                        errors.Add(_exportToCsvService.LastError);
                                    }

                                    _loggingService.Info($"Exported {exported} items for {upload.RecordUuid}");
                                    summary.AppendLine(string.Format(Resources.ExportToCsvSummaryFormat03, exported));
                                }

                                if (images)
                                {
                                    _loggingService.Info("Export images for " + upload.RecordUuid);
                                    var exported = _exportToCsvService.WriteImagesToCsv(downloadedFile,
                                        System.IO.Path.Combine(folder,
                                            $"Images_{upload.UploadedDateTime:yyyy-MM-dd-HH-mm}.csv"), upload.CollectionId);
                                    if (exported < 0 && !string.IsNullOrEmpty(_exportToCsvService.LastError))
                                    {
                                        errors.Add(_exportToCsvService.LastError);
                                    }

                                    _loggingService.Info($"Exported {exported} images for {upload.RecordUuid}");
                                    summary.AppendLine(string.Format(Resources.ExportToCsvSummaryFormat04, exported));
                                }

                                if (tasks)
                                {
                                    _loggingService.Info("Export tasks for " + upload.RecordUuid);
                                    var exported = _exportToCsvService.WriteTasksToCsv(downloadedFile,
                                        System.IO.Path.Combine(folder,
                                            $"Tasks_{upload.UploadedDateTime:yyyy-MM-dd-HH-mm}.csv"),
                                        upload.CollectionId);
                                    if (exported < 0 && !string.IsNullOrEmpty(_exportToCsvService.LastError))
                                    {
                                        errors.Add(_exportToCsvService.LastError);
                                    }

                                    _loggingService.Info($"Exported {exported} tasks for {upload.RecordUuid}");
                                    summary.AppendLine(string.Format(Resources.ExportToCsvSummaryFormat06, exported));

                                    _loggingService.Info("Export tasks entries for " + upload.RecordUuid);
                                    // Unlike the other exports, task entries take the folder and
                                    // the file name as separate arguments.
                                    var exportedEntries = _exportToCsvService.WriteTasksEntriesToCsv(downloadedFile,
                                        folder,
                                            $"TaskEntries_{upload.UploadedDateTime:yyyy-MM-dd-HH-mm}.csv",
                                        upload.CollectionId);
                                    if (exportedEntries < 0 && !string.IsNullOrEmpty(_exportToCsvService.LastError))
                                    {
                                        errors.Add(_exportToCsvService.LastError);
                                    }

                                    _loggingService.Info($"Exported {exportedEntries} task entries for {upload.RecordUuid}");
                                    summary.AppendLine(string.Format(Resources.ExportToCsvSummaryFormat07, exportedEntries));
                                }
                                
                                // display errors
                                if (errors.Any())
                                {
                                    var errorsText = string.Format(Resources.ExportToCsvErrorsFormat, string.Join(Environment.NewLine, errors));
                                    _pageDialogService.Show(errorsText, Resources.ExportToCsvErrorsTitle);
                                    summary.AppendLine(string.Format(Resources.ExportToCsvSummaryFormat05, errorsText));
                                }
                              
                                summary.AppendLine();
                            }
                            catch (StorageException)
                            {
                                // Unlike sync, a missing storage file stops the whole export
                                // rather than skipping to the next upload.
                                ShowError(Resources.DeletedChangeFileMessage);
                                return;
                            }
                            catch (TaskCanceledException)
                            {
                                _loggingService.Info("Export to CSV cancelled");
                                return;
                            }
                            finally
                            {
                                _loggingService.Info("Export to CSV finished.");

                                // The temporary download is removed after every upload, whether
                                // the export succeeded, failed or was cancelled.
                                if (!string.IsNullOrEmpty(downloadedFile) && System.IO.File.Exists(downloadedFile))
                                {
                                    System.IO.File.Delete(downloadedFile);
                                }
                            }
                        }

                        // Reached only when every selected upload was processed without an early
                        // return.
                        _pageDialogService.ShowExportToCsvSummary(summary.ToString(), folder);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure is logged only; no error is shown to the user.
                _loggingService.Error(ex, Resources.JobListErrorExporting);
            }
            finally
            {
                // Removed in finally so the handler is detached on every exit path, including the
                // early returns.
                progress.ProgressChanged -= ProgressChangedHandler;
            }
        }

        #endregion
    }
}
