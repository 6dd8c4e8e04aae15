/*
 * Backs a screen that lists uploads from handheld devices waiting to go to the inbox, plus a
 * second view of recent jobs that finished with errors or warnings. Refreshing fetches the
 * available uploads, users and collections, fills display names on each record, then reruns the
 * search, so the bound collection is a filtered copy of the full list. Syncing downloads each
 * selected upload and posts it either in-process through a post session or through a separate
 * terminal process. It then marks the upload synced, deletes the local file and refreshes the
 * list. One cancellation token source, replaced at each sync batch, is shared by the download, the
 * post session and the cancel command.
 */
using IrisAppMan.Internal;
using IrisAppMan.Messages;
using IrisAppMan.Model;
using IrisAppMan.Properties;
using IrisAppMan.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using LorreLio.BusinessLayer.Post;
using LorreLio.BusinessLayer.Services;
using LorreLio.DataLayer.Model;
using LorreLio.Repositories;
using ServiceStack.Data;
using ServiceStack.OrmLite;

namespace IrisAppMan.ViewModels
{
    public class ReadyForInboxViewModel : SearchableBaseViewModel, INavigationAware
    {
        private readonly ISyncService _syncService;
        private readonly IDownloadHandHeldUploadsService _downloadHandHeldUploadsService;
        private readonly IUsersService _usersService;
        private readonly IPageDialogService _pageDialogService;
        private readonly ILoggingService _loggingService;
        private readonly IGlobalsService _globalsService;

        /// <summary>
        /// Full, unfiltered list from the last refresh, newest first; Search copies from it into
        /// UploadedRecords, so filtering never loses records. Null until the first refresh, which
        /// OnNavigatedTo uses to load only once.
        /// </summary>
        private List<UploadRecord> _allRecords;
        private ObservableCollection<UploadRecord> _uploadedRecords;
        private bool _selectAll;
        /// <summary>
        /// Replaced at the start of every sync batch, so CancelProcess cancels only the batch
        /// currently running.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private UploadRecord _selectedRow;

        private bool _showLoadFromFile;

        public ReadyForInboxViewModel(ISyncService syncService, IDownloadHandHeldUploadsService downloadHandHeldUploadsService,
            IEventAggregator eventAggregator, IUsersService usersService, IPageDialogService pageDialogService, ILoggingService loggingService,
            IGlobalsService globalsService):base()
        {
            _syncService = syncService;
            _downloadHandHeldUploadsService = downloadHandHeldUploadsService;
            _usersService = usersService;
            _pageDialogService = pageDialogService;
            _loggingService = loggingService;
            _globalsService = globalsService;

            // A LoadInboxErrorsEvent toggles the job list view the same way the button does.
            eventAggregator.GetEvent<StartWaitingEvent>().Subscribe(m => StartWaiting(m));
            eventAggregator.GetEvent<StopWaitingEvent>().Subscribe(StopWaiting);
            eventAggregator.GetEvent<LoadInboxErrorsEvent>().Subscribe(LoadInboxErrorsEventHandler);

            // The job list starts hidden, so the button first offers to show job status.
            _showJobListButtonLabel = Resources.ShowJobStatus;
        }

        public ObservableCollection<UploadRecord> UploadedRecords
        {
            get => _uploadedRecords;
            set => SetProperty(ref _uploadedRecords, value);
        }

        public bool SelectAll
        {
            get => _selectAll;
            // Setting the flag pushes the same value onto every record currently shown; records
            // filtered out by the search keep their own selection.
            set
            {
                SetProperty(ref _selectAll, value);
                if (UploadedRecords != null)
                {
                    foreach (var item in UploadedRecords)
                    {
                        item.IsSelected = value;
                    }
                }
            }
        }

        public UploadRecord SelectedRow
        {
            get => _selectedRow;
            set => SetProperty(ref _selectedRow, value);
        }

        public bool ShowLoadFromFile
        {
            get => _showLoadFromFile;
            set => SetProperty(ref _showLoadFromFile, value);
        }

        #region Job List
        private bool _showJobList;
        private string _showJobListButtonLabel;

        public bool ShowJobList
        {
            get => _showJobList;
            set => SetProperty(ref _showJobList, value);
        }

        public string ShowJobListButtonLabel
        {
            get => _showJobListButtonLabel;
            set => SetProperty(ref _showJobListButtonLabel, value);
        }

        private List<JobListItem> _jobList = new List<JobListItem>();

        public List<JobListItem> JobList
        {
            get => _jobList;
            set => SetProperty(ref _jobList, value);
        }
        #endregion

        private DelegateCommand _refreshUploadsListCommand;

        public DelegateCommand RefreshUploadsListCommand =>
            _refreshUploadsListCommand ?? (_refreshUploadsListCommand = new DelegateCommand(ExecuteRefreshUploadsListCommand));

        /// <summary>
        /// Upload list and users are fetched concurrently, then collections. Each record's
        /// ModInitFullName falls back to its raw ModInit when no user has a matching PersInit, and
        /// CollectionName is left as it was when no collection matches. The search is rerun
        /// afterwards so the current filter applies to the new data, and the selection is cleared.
        /// </summary>
        private async void ExecuteRefreshUploadsListCommand()
        {
            _loggingService.Info("ExecuteRefreshUploadsListCommand start");

            var uploadListTask = _downloadHandHeldUploadsService.GetAvailableFileList(null);
            var userTask = _usersService.GetAllUsersAsync();

            await Task.WhenAll(uploadListTask, userTask);

            _allRecords = uploadListTask.Result.OrderByDescending(r => r.UploadedDateTime).ToList();
            var users = userTask.Result;
            var collections = (await GetAllCollections()).ToList();

            foreach (var record in _allRecords)
            {
                var user = users.FirstOrDefault(u => u.PersInit == record.ModInit);
                record.ModInitFullName = user == null ? record.ModInit : user.FullName;

                var collection = collections.FirstOrDefault(c => c.CollID == record.CollectionId);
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
        /// Same result as ExecuteRefreshUploadsListCommand, but the fetches run one after another
        /// and the method can be awaited, so a caller knows when the list is ready.
        /// </summary>
        public async Task RefreshUploadsListBatch()
        {
            _loggingService.Info("ExecuteRefreshUploadsListCommand start");

            _allRecords = await _downloadHandHeldUploadsService.GetAvailableFileList(null);
            var users = await _usersService.GetAllUsersAsync();
            _allRecords = _allRecords.OrderByDescending(r => r.UploadedDateTime).ToList();
            var collections = (await GetAllCollections()).ToList();

            foreach (var record in _allRecords)
            {
                var user = users.FirstOrDefault(u => u.PersInit == record.ModInit);
                record.ModInitFullName = user == null ? record.ModInit : user.FullName;

                var collection = collections.FirstOrDefault(c => c.CollID == record.CollectionId);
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
        /// The await sits inside the using block, so the repository is disposed only after the
        /// fetch has completed.
        /// </summary>
        private async Task<IEnumerable<Collection>> GetAllCollections()
        {
            using(var repo = new CollectionRepo("SERVER", null))
            {
                return await repo.FetchAllAsync();
            }
        }

        /// <summary>
        /// Last job id produced by a sync, set by the post session path or from the terminal
        /// process exit code.
        /// </summary>
        public int JobId { get; set; }

        private DelegateCommand _syncCommand;

        public DelegateCommand SyncCommand =>
            _syncCommand ?? (_syncCommand = new DelegateCommand(ExecuteSyncCommand));

        public async void ExecuteSyncCommand()
        {
            await ExecuteSyncBatch();
        }

        /// <summary>
        /// Runs through the selected uploads in order. Any failure (empty download path, a
        /// collection id of 0 from SyncUpload, or cancellation) ends the whole batch, not just that
        /// item; the remaining selections are skipped. The inner finally deletes each downloaded
        /// file however its item ends, and the outer finally detaches the progress handler and
        /// refreshes the list even after an early return.
        /// </summary>
        public async Task ExecuteSyncBatch()
        {
            BeforeStartProcess();
            Progress<long> progress = new Progress<long>();
            progress.ProgressChanged += Progress_ProgressChanged;
            // A fresh source is needed because a source that was cancelled earlier would cancel
            // this batch at once.
            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                var selections = UploadedRecords.Where(r => r.IsSelected).ToList();
                if (selections.None())
                {
                    ShowError(Resources.SelectAtLeastOneItemErrorMessage);
                    return;
                }

                // The wait indicator starts at 0 percent and is disposed when the using block
                // exits, including on the early returns inside it.
                using (StartWaiting(string.Format(Resources.DownloadInboxFile, 0)))
                {
                    foreach (var selection in selections)
                    {
                        var path = string.Empty;
                        try
                        {
                            path = await _downloadHandHeldUploadsService.Download(selection, progress, _cancellationTokenSource.Token);

                            if (string.IsNullOrEmpty(path))
                            {
                                return;
                            }

                            // A result of 0 means the post failed or was cancelled; any other
                            // value is the collection the upload was posted into.
                            var currentCollectionId = await SyncUpload(path);

                            if (currentCollectionId == 0)
                            {
                                return;
                            }

                            // Runs only after a successful post, so an upload that failed stays in
                            // the list unsynced.
                            await _downloadHandHeldUploadsService.SetStatusToSynced(selection, currentCollectionId);
                        }
                        catch (TaskCanceledException)
                        {
                            return;
                        }
                        finally
                        {
                            //Delete the downloaded file post processing so that it is removed even if error or set to incomplete.
                            if (!string.IsNullOrEmpty(path) && File.Exists(path))
                            {
                                File.Delete(path);
                            }
                        }
                    }
                }
            }
            finally
            {
                progress.ProgressChanged -= Progress_ProgressChanged;
                RefreshUploadsListCommand.Execute();
            }
        }

        /// <summary>
        /// Returns the collection id, or 0 on failure. With verbose status on, the upload is loaded
        /// and posted by a post session on a thread pool task, which reports progress text through
        /// setWaitMessage. Otherwise DefaultSync runs synchronously on the calling thread, and the
        /// finished result is wrapped with Task.FromResult.
        /// </summary>
        private Task<int> SyncUpload(string path)
        {
            // Wraps the WaitMessage assignment in a Dispatcher invoke so the post session can
            // report status text from inside its task.
            Action<string> setWaitMessage = m => Dispatcher.CurrentDispatcher.Invoke(new Action<string>(m2 => WaitMessage = m2), m);
            setWaitMessage(Resources.SendingToInbox);
            try
            {
                if (Settings.Default.VerboseInboxProcessingStatus)
                {
                    Corema.Data.Rules.DbConfig.InitDbConn();
                    return Task.Run(() =>
                    {
                        using (var conn = DbConnection.Source.Open())
                        {
                            PostSession session = new PostSession(conn, _loggingService);
                            DatabaseVersion dbVer = new DatabaseVersion() { VersionId = 1, AppManagerVersion = "1.0", SchemaVersion = "1.0" };
                            // When Load returns false, Post is skipped and 0 is returned.
                            if (session.Load(path, setWaitMessage, dbVer, _cancellationTokenSource.Token))
                            {
                                setWaitMessage(Resources.SendingToInbox);
                                if (session.Post(_globalsService.PersInit, setWaitMessage,
                                    _cancellationTokenSource.Token) == false)
                                {
                                    return 0;
                                }
                            }
                            else
                            {
                                return 0;
                            }
                            // Read before returning so JobId matches the job this post created.
                            JobId = session.GetLastJobId();
                            return session.CollectionId;
                        }
                    });
                }
                else
                {
                    // A false result means the terminal process reported failure and an error
                    // dialog has already been shown.
                    if (DefaultSync(path) == false)
                    {
                        return Task.FromResult(0);
                    }

                    return Task.FromResult(_syncService.GetCollectionId(path));
                }
            }
            catch (TaskCanceledException)
            {
                _loggingService.Info("SyncUpload cancelled by user");
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Posts the file by starting IrisAppManTerm.exe with the SYNCH verb, the quoted path and
        /// the quoted user name, then waits for it to finish. When batch processing is enabled and
        /// no user name is set yet, the credentials are first filled from the decrypted settings.
        /// An exit code of 0 is treated as failure; any other exit code is stored as JobId.
        /// </summary>
        private bool DefaultSync(string path)
        {
            if (Settings.Default.BatchProcEnabled && string.IsNullOrEmpty(GlobalsService.UserName))
            {
                GlobalsService.UserName = SecureIt.DecryptString(Settings.Default.BatchProcessingToken1);
                GlobalsService.Password = SecureIt.DecryptString(Settings.Default.BatchProcessingToken2);
            }

            var process = new Process()
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    CreateNoWindow = true,
                    FileName = "IrisAppManTerm.exe",
                    Arguments = "SYNCH " + QuoteArgument(path) + " " + QuoteArgument(GlobalsService.UserName)
                }
            };

            process.Start();
            // The password goes through standard input, where other processes cannot read it as
            // they can the command line.
            process.StandardInput.WriteLine(GlobalsService.Password);
            // Closing input signals end of input to the child after the single password line.
            process.StandardInput.Close();
            // Output is read to the end before WaitForExit, so a child that fills the redirected
            // output pipe cannot block while this side waits for it to exit.
            var output = process.StandardOutput.ReadToEnd();

            process.WaitForExit();

            _loggingService.Info("Output from shelling the synch" + output);
            _loggingService.Info("ExitCode: " + process.ExitCode);

            if (process.ExitCode == 0)
            {
                _pageDialogService.Show(Resources.SendToInboxError, Resources.SendToInboxErrorTitle);
                return false;
            }
            else//when successful it returns the JobId
            {
                JobId = process.ExitCode;
                _loggingService.Info("JobId: " + JobId);
            }

            return true;
        }

        /// <summary>
        /// Quotes a value as one command-line argument under the usual Windows parsing rules.
        /// Backslashes just before a quote are doubled and the quote is escaped, and trailing
        /// backslashes are doubled so they do not escape the closing quote. For example, C:\dir\
        /// becomes "C:\dir\\" and a"b becomes "a\"b". A null value becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            var escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        private void Progress_ProgressChanged(object sender, long value)
        {
            // Only exact multiples of 10 update the text: a report of 30 shows 30 percent, while
            // 35 is ignored.
            if (value % 10 != 0) //only update the value every 10% to improve performance
                return;

            WaitMessage = string.Format(Resources.DownloadInboxFile, value);
        }

        protected override void CancelProcess()
        {
            base.CancelProcess();
            // The null-conditional guard covers cancel being requested when no source is set;
            // otherwise the current batch's download and post are cancelled.
            _cancellationTokenSource?.Cancel();
        }

        private DelegateCommand _deleteRecordCommand;

        public DelegateCommand DeleteRecordCommand =>
            _deleteRecordCommand ?? (_deleteRecordCommand = new DelegateCommand(ExecuteDeleteRecordCommand));

        /// <summary>
        /// With nothing selected an error is shown and nothing is deleted. Otherwise the user
        /// confirms once, the selected files are deleted one at a time on the thread pool, each
        /// awaited before the next, and the list is refreshed afterwards.
        /// </summary>
        private async void ExecuteDeleteRecordCommand()
        {
            var selections = UploadedRecords.Where(r => r.IsSelected).ToList();

            if (selections.Any())
            {
                if (!_pageDialogService.AsQuestion(Resources.ReadyForInboxDeleteQuestion, Resources.ApplicationTitle))
                {
                    return;
                }

                foreach (var record in selections)
                {
                    await Task.Run(async () =>
                    {
                        return await _downloadHandHeldUploadsService.DeleteFile(record.CollectionId, record.RecordUuid);
                    });
                }

                await Task.Run(() =>
                {
                    RefreshUploadsListCommand.Execute();
                });
            }
            else
            {
                ShowError(Resources.SelectAtLeastOneItemErrorMessage);
            }
        }

        private DelegateCommand _loadFromFileCommand;

        public DelegateCommand LoadFromFileCommand =>
            _loadFromFileCommand ?? (_loadFromFileCommand = new DelegateCommand(ExecuteLoadFromFileCommand));

        private void ExecuteLoadFromFileCommand()
        {
            string path = _pageDialogService.SelectInboxFile();
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            // The returned task is not awaited here, so the command returns as soon as SyncUpload
            // hands back its task.
            SyncUpload(path);
        }

        /// <summary>
        /// ExecuteShowJobsCommand flips ShowJobList, so arriving while the job list is showing
        /// switches back to the uploads view. The uploads are loaded only on the first visit, while
        /// _allRecords is still null.
        /// </summary>
        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (ShowJobList)
            {
                ExecuteShowJobsCommand();
            }

            if (_allRecords == null)
            {
                await Task.Run(() => { RefreshUploadsListCommand.Execute(); });
            }
        }

        /// <summary>
        /// Returning true makes Prism reuse this instance for every navigation to the view, which
        /// keeps _allRecords and the search state between visits.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// In job list mode an empty search reloads jobs from the server, and a non-empty one
        /// filters the JobList currently shown, so each new term narrows the previous result until
        /// an empty search reloads. In upload mode filtering always starts from _allRecords.
        /// ModInit must equal the search text exactly, ignoring case, while full name and
        /// collection name match on any substring.
        /// </summary>
        protected override void Search()
        {
            if (ShowJobList)
            {
                if (string.IsNullOrEmpty(SearchString))
                {
                    Task.Run(async () =>
                    {
                        await LoadJobList();
                    });
                }
                else
                {
                    var searchStringUpper = SearchString.ToUpper();
                    var items = JobList
                        .Where(u => StringContains(u.CollectionName, searchStringUpper)
                            || StringContains(u.SourceName, searchStringUpper)
                            || StringContains(u.StatusInfo, searchStringUpper)
                        );
                    JobList = new List<JobListItem>(items);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(SearchString))
                {
                    UploadedRecords = new ObservableCollection<UploadRecord>(_allRecords ?? new List<UploadRecord>());
                }
                else
                {
                    var searchStringUpper = SearchString.ToUpper();
                    var items = (_allRecords ?? new List<UploadRecord>())
                        .Where(u => StringContains(u.ModInitFullName, searchStringUpper)
                            || u.ModInit.ToUpper() == searchStringUpper
                            || StringContains(u.CollectionName, searchStringUpper)
                        );
                    UploadedRecords = new ObservableCollection<UploadRecord>(items);
                }
            }
        }

        /// <summary>
        /// Case-insensitive only when the caller passes an upper-cased search string, as Search
        /// does. A null or empty value never matches, so records without a name drop out of any
        /// non-empty search.
        /// </summary>
        internal static bool StringContains(string value, string contains)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            return value.ToUpper().Contains(contains);
        }

        private void LoadInboxErrorsEventHandler()
        {
            ExecuteShowJobsCommand();
        }

        private DelegateCommand _showJobsCommand;

        public DelegateCommand ShowJobsCommand =>
            _showJobsCommand ?? (_showJobsCommand = new DelegateCommand(ExecuteShowJobsCommand));

        private async void ExecuteShowJobsCommand()
        {
            // The label is set from the state before toggling: when the job list is about to
            // appear, the button offers to go back to the inbox, and the other way round.
            ShowJobListButtonLabel = ShowJobList ? Resources.ShowJobStatus : Resources.ShowInbox;

            ShowJobList = !ShowJobList;
            if (ShowJobList)
            {
                await LoadJobList();
            }
        }

        /// <summary>
        /// Keeps only jobs whose status is ProcessedWithError or ProcessedWithWarning, out of those
        /// FetchLast1000Async returns. A job whose CollID matches no collection gets a null
        /// CollectionName. On any exception the error is logged and JobList keeps its previous
        /// contents.
        /// </summary>
        private async Task LoadJobList()
        {
            try
            {
                var collections = (await GetAllCollections()).ToList();
                var jobList = new List<JobListItem>();
                using (var repo = new ExJobRepo("SERVER"))
                {
                    var jobsWithErrors = (await repo.FetchLast1000Async()).Where(j => j.ExJobStatus == (int)ExJobStatusType.ProcessedWithError || j.ExJobStatus == (int)ExJobStatusType.ProcessedWithWarning);
                    foreach (var jobWithErrors in jobsWithErrors)
                    {
                        jobList.Add(new JobListItem
                        {
                            JobId = jobWithErrors.JobID,
                            SourceName = jobWithErrors.SourceName,
                            StatusInfo = jobWithErrors.StatusInfo,
                            JobListModDate = jobWithErrors.ModDate,
                            CollectionName = (from c in collections
                                              where c.CollID == jobWithErrors.CollID
                                              select c.CollName).FirstOrDefault()
                        });
                    }
                }
                JobList = jobList;
            }
            catch (Exception ex)
            {
                _loggingService.Error(ex, Resources.JobListErrorLoading);
            }
        }

        private DelegateCommand _exportJobsCommand;

        public DelegateCommand ExportJobsCommand =>
            _exportJobsCommand ?? (_exportJobsCommand = new DelegateCommand(ExecuteExportJobsCommand));

        /// <summary>
        /// Writes the rows currently in JobList, including any search filter, as tab-separated
        /// lines (job id, source, status, collection, modified date) to JobList.log in the chosen
        /// folder. An existing file there is overwritten, a cancelled folder dialog writes nothing,
        /// and failures are only logged.
        /// </summary>
        private void ExecuteExportJobsCommand()
        {
            try
            {
                string path = _pageDialogService.SelectExportFolder(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
                if (!string.IsNullOrEmpty(path))
                {
                    var sb = new StringBuilder();
                    foreach (var j in JobList)
                    {
                        sb.AppendLine(string.Format("{0}\t{1}\t{2}\t{3}\t{4}", j.JobId, j.SourceName, j.StatusInfo, j.CollectionName, j.JobListModDate));
                    }
                    path = System.IO.Path.Combine(path, "JobList.log");
                    File.WriteAllText(path, sb.ToString());
                }
            }
            catch (Exception ex)
            {
                _loggingService.Error(ex, Resources.JobListErrorExporting);
            }
        }
    }

    /// <summary>
    /// One row of the job list view and of its export, built by LoadJobList from a job record and
    /// its collection name.
    /// </summary>
    public class JobListItem
    {
        public int JobId { get; set; }
        public string SourceName { get; set; }
        public string StatusInfo { get; set; }
        public DateTime JobListModDate { get; set; }
        public string CollectionName { get; set; }
    }
}
