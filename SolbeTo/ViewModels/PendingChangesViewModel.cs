/*
 * Backs a screen that lists uploaded change records from the hand-held uploads service and lets
 * the user filter them by status, search, select rows and act on them. A refresh fetches the file
 * list for the status chosen in StatusFilter and sorts it newest upload first. It then fills in
 * user full names and collection names and keeps the result in _allRecords. Search copies a
 * filtered view of that list into UploadedRecords, and the commands act on the records whose
 * IsSelected flag is set. The commands delete records, export them to CSV, show an upload summary,
 * open the compare view or mark a record as processed, and most wrap their work in StartWaiting.
 * Navigating to the view triggers the first refresh, and while IsComparing is set it also
 * redirects to the compare view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SolbeTo.Internal;
using SolbeTo.Messages;
using SolbeTo.Properties;
using SolbeTo.Services;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using LorreLio.AppServer.ServiceModel.Transfer;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace SolbeTo.ViewModels
{
    /// <summary>
    /// Implements INavigationAware so the region manager calls OnNavigatedTo each time the view is
    /// shown. Because IsNavigationTarget returns true, an existing instance is reused rather than a
    /// new one created.
    /// </summary>
    public class PendingChangesViewModel : SearchableBaseViewModel, INavigationAware
    {
        /// <summary>
        /// Services are injected once in the constructor and never reassigned. The event aggregator
        /// is used only for the two subscriptions and is not stored.
        /// </summary>
        private readonly IGlobalsService _globalsService;
        private readonly IDownloadHandHeldUploadsService _downloadHandHeldUploadsService;
        private readonly IUsersService _usersService;
        private readonly IPageDialogService _pageDialogService;
        private readonly ILoggingService _loggingService;
        private readonly IExportToCsvService _exportToCsvService;
        private readonly IDataChangesConversionService _dataChangesConversionService;
        private readonly IRegionManager _regionManager;

        /// <summary>
        /// Holds the full, unfiltered list from the last refresh, sorted newest upload first. It
        /// stays null until the first refresh, and OnNavigatedTo checks this to decide whether to
        /// load.
        /// </summary>
        private List<UploadRecord> _allRecords;
        /// <summary>
        /// Filtered view of _allRecords that the list shows. Search replaces it with a new
        /// collection each time rather than editing it in place.
        /// </summary>
        private ObservableCollection<UploadRecord> _uploadedRecords;

        private bool _selectAll;
        private UploadRecord _selectedRow;
        /// <summary>
        /// Status choices offered in the filter, built once in the constructor; _statusFilter holds
        /// the chosen entry.
        /// </summary>
        private List<ChangeStatusViewModel> _status;
        private ChangeStatusViewModel _statusFilter;

        /// <summary>
        /// Each StatusFilter branch leaves exactly one of these four flags true. The last three are
        /// passed to the service to choose which list to fetch, and Ready corresponds to all three
        /// being false.
        /// </summary>
        private bool _showReadyList;
        private bool _showProcessedList;
        private bool _showPartialList;
        private bool _showProcessingList;

        private bool _isDebug;

        public PendingChangesViewModel(IGlobalsService globalsService,
            IDownloadHandHeldUploadsService downloadHandHeldUploadsService,
            IEventAggregator eventAggregator,
            IUsersService usersService,
            IPageDialogService pageDialogService,
            ILoggingService loggingService,
            IExportToCsvService exportToCsvService,
            IDataChangesConversionService dataChangesConversionService,
            IRegionManager regionManager)
        {
            _globalsService = globalsService;
            _downloadHandHeldUploadsService = downloadHandHeldUploadsService;
            _usersService = usersService;
            _pageDialogService = pageDialogService;
            _loggingService = loggingService;
            _exportToCsvService = exportToCsvService;
            _dataChangesConversionService = dataChangesConversionService;
            _regionManager = regionManager;

            // The start event's payload is passed to StartWaiting as the message; the stop event
            // is handled directly by StopWaiting.
            eventAggregator.GetEvent<StartWaitingEvent>().Subscribe(m => StartWaiting(m));
            eventAggregator.GetEvent<StopWaitingEvent>().Subscribe(StopWaiting);

            // The order here is the order shown in the filter, and the first entry, Ready, is the
            // default.
            Status = new List<ChangeStatusViewModel>
            {
                new ChangeStatusViewModel { Status = ChangeStatusViewModel.Ready, Name = Resources.Ready },
                new ChangeStatusViewModel { Status = ChangeStatusViewModel.Processing, Name = Resources.Processing },
                new ChangeStatusViewModel { Status = ChangeStatusViewModel.Processed, Name = Resources.Processed },
                new ChangeStatusViewModel { Status = ChangeStatusViewModel.PartialSubmissions, Name = Resources.PartialSubmissions },
            };
            // Setting the field instead of the property bypasses the StatusFilter setter, so
            // construction does not start a refresh. The Show flags are set by hand to match
            // Ready.
            _statusFilter = Status.First();
            ShowReadyList = true;
            ShowProcessedList = false;
            ShowPartialList = false;
        }

        /// <summary>
        /// Static, so every instance shares it. The compare commands set it to true, and
        /// OnNavigatedTo checks it to redirect to the compare view.
        /// </summary>
        public static bool IsComparing { get; set; }
        public ObservableCollection<UploadRecord> UploadedRecords
        {
            get => _uploadedRecords;
            set => SetProperty(ref _uploadedRecords, value);
        }

        public bool SelectAll
        {
            get => _selectAll;
            set
            {
                // Applies the new value to every record currently in UploadedRecords. Records
                // hidden by the current search keep their old IsSelected state.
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

        /// <summary>
        /// The single highlighted row, which is separate from the checkbox selection.
        /// SetStatusOfSelectedItemToProcessed acts on this row only.
        /// </summary>
        public UploadRecord SelectedRow
        {
            get => _selectedRow;
            set => SetProperty(ref _selectedRow, value);
        }

        public List<ChangeStatusViewModel> Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public ChangeStatusViewModel StatusFilter
        {
            get => _statusFilter;
            set
            {
                // Each known status sets its own Show flag, clears the other three and then
                // refreshes the list; an unknown status only stores the value. The flags must be
                // set before RefreshUploadsListCommand runs because the refresh reads them.
                SetProperty(ref _statusFilter, value);
                if (_statusFilter.Status == ChangeStatusViewModel.Ready)
                {
                    ShowReadyList = true;
                    ShowProcessedList = false;
                    ShowPartialList = false;
                    ShowProcessingList = false;
                    if (RefreshUploadsListCommand.CanExecute())
                    {
                        RefreshUploadsListCommand.Execute();
                    }
                }
                else if (_statusFilter.Status == ChangeStatusViewModel.Processed)
                {
                    ShowReadyList = false;
                    ShowProcessedList = true;
                    ShowPartialList = false;
                    ShowProcessingList = false;
                    if (RefreshUploadsListCommand.CanExecute())
                    {
                        RefreshUploadsListCommand.Execute();
                    }
                }
                else if (_statusFilter.Status == ChangeStatusViewModel.PartialSubmissions)
                {
                    ShowReadyList = false;
                    ShowProcessedList = false;
                    ShowPartialList = true;
                    ShowProcessingList = false;
                    if (RefreshUploadsListCommand.CanExecute())
                    {
                        RefreshUploadsListCommand.Execute();
                    }
                }
                else if (_statusFilter.Status == ChangeStatusViewModel.Processing)
                {
                    ShowReadyList = false;
                    ShowProcessedList = false;
                    ShowPartialList = false;
                    ShowProcessingList = true;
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
        
        public bool ShowPartialList
        {
            get => _showPartialList;
            set => SetProperty(ref _showPartialList, value);
        }

        public bool ShowProcessingList
        {
            get => _showProcessingList;
            set => SetProperty(ref _showProcessingList, value);
        }

        public bool IsDebug
        {
            get => _isDebug;
            set => SetProperty(ref _isDebug, value);
        }

        private DelegateCommand _refreshUploadsListCommand;
        /// <summary>
        /// Created on first access and cached, so every caller shares one command instance; the
        /// other commands below follow the same pattern.
        /// </summary>
        public DelegateCommand RefreshUploadsListCommand => _refreshUploadsListCommand ?? (_refreshUploadsListCommand = new DelegateCommand(ExecuteRefreshUploadsListCommand));

        /// <summary>
        /// This is an async void command handler. Callers that Execute it do not wait for the
        /// download to finish, and any exception thrown here is not returned to them.
        /// </summary>
        private async void ExecuteRefreshUploadsListCommand()
        {
            _loggingService.Info("ExecuteRefreshUploadsListCommand start");
            DismissError();
            // The wait started here is bound to the using block and is disposed when the block
            // exits, whether normally or by an exception.
            using (StartWaiting(Resources.DownloadingChangeList))
            {
                // The first argument is passed as null. The three flags select the processed,
                // partial or processing list, and all three false corresponds to Ready.
                _allRecords = await _downloadHandHeldUploadsService.GetAvailableFileList(null, ShowProcessedList, ShowPartialList, ShowProcessingList);
                // Sorts newest upload first; Search keeps this order for the ready list.
                _allRecords = _allRecords.OrderByDescending(r => r.UploadedDateTime).ToList();
                var users = await _usersService.GetAllUsersAsync();
                var collections = (await GetAllCollections()).ToList();
                foreach (var record in _allRecords)
                {
                    // Users are matched by initials. When no user matches, the initials themselves
                    // are shown as the full name, so an unknown "XY" displays as "XY".
                    var modInit = users.FirstOrDefault(u => u.PersInit == record.ModInit);
                    record.ModInitFullName = modInit == null ? record.ModInit : modInit.FullName;
                    // A record whose collection id has no match keeps whatever CollectionName it
                    // already had.
                    var collection = collections.FirstOrDefault(c => c.CollID == record.CollectionId);
                    if (collection != null)
                    {
                        record.CollectionName = collection.CollName;
                    }
                }

                // Rebuilds the visible list through the inherited search command, then clears the
                // select-all box. Clearing it also unchecks every visible record through the
                // SelectAll setter.
                SearchCommand.Execute();
                SelectAll = false;
                _loggingService.Info("ExecuteRefreshUploadsListCommand done");
            }
        }

        /// <summary>
        /// Runs the same loading steps as the refresh command but can be awaited, and it skips the
        /// wait message and the error reset. It never asks for the processing list, because false
        /// is passed for that flag.
        /// </summary>
        public async Task RefreshUploadsListBatch()
        {
            _loggingService.Info("ExecuteRefreshUploadsListCommand start");
            _allRecords = await _downloadHandHeldUploadsService.GetAvailableFileList(null, ShowProcessedList, ShowPartialList, false);
            var users = await _usersService.GetAllUsersAsync();
            _allRecords = _allRecords.OrderByDescending(r => r.UploadedDateTime).ToList();
            var collections = (await GetAllCollections()).ToList();
            foreach (var record in _allRecords)
            {
                var modInit = users.FirstOrDefault(u => u.PersInit == record.ModInit);
                record.ModInitFullName = modInit == null ? record.ModInit : modInit.FullName;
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
        /// Opens a repository for each call. Because the await sits inside the using block, the
        /// repository is disposed only after FetchAllAsync has completed.
        /// </summary>
        private async Task<IEnumerable<Collection>> GetAllCollections()
        {
            using (var repo = new CollectionRepo("SERVER", null))
            {
                return await repo.FetchAllAsync();
            }
        }

        /// <summary>
        /// Replaced with a new source at the start of each CSV export, so CancelProcess cancels
        /// only the export currently running. The initial instance covers cancel calls made before
        /// any export.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        protected override void CancelProcess()
        {
            // Runs the base cancellation first, then signals the token that the export passes to
            // each download.
            base.CancelProcess();
            _cancellationTokenSource?.Cancel();
        }

        private DelegateCommand _deleteRecordCommand;
        public DelegateCommand DeleteRecordCommand => _deleteRecordCommand ?? (_deleteRecordCommand = new DelegateCommand(ExecuteDeleteRecordCommand));

        private async void ExecuteDeleteRecordCommand()
        {
            // Only checked records in the visible list are deleted, and nothing is sent unless the
            // user confirms.
            var toBeDeletedRecords = UploadedRecords.Where(r => r.IsSelected).ToList();
            if (toBeDeletedRecords.Any())
            {
                if (!_pageDialogService.AsQuestion(Resources.ReadyForInboxDeleteQuestion, Resources.ApplicationTitle))
                {
                    return;
                }

                foreach (var record in toBeDeletedRecords)
                {
                    // Deletions run one after another, each awaited before the next starts. An
                    // exception ends the loop, and the remaining records are not deleted.
                    await Task.Run(async () => await _downloadHandHeldUploadsService.DeleteFile(record.CollectionId, record.RecordUuid));
                }
                
                // The list is reloaded afterwards so the deleted records disappear from it.
                await Task.Run(() => RefreshUploadsListCommand.Execute());
            }
            else
            {
                ShowError(Resources.SelectAtLeastOneItemErrorMessage);
            }
        }

        public async void OnNavigatedTo(NavigationContext navigationContext)
        {
            // While IsComparing is set, navigation is redirected to the compare view, but the rest
            // of this method still runs.
            if (IsComparing)
            {
                _regionManager.RequestNavigate("ContentRegion", "PendingChangesCompare");
            }
            // Loads only on the first visit; later visits keep the existing list unless asked to
            // refresh.
            if (_allRecords == null)
            {
                await Task.Run(() => RefreshUploadsListCommand.Execute());
            }

            if (navigationContext.Parameters.Any())
            {
                // An Action parameter equal to "RefreshList" forces a reload even when a list is
                // already loaded.
                if (navigationContext.Parameters["Action"].ToString() == "RefreshList")
                {
                    RefreshUploadsListCommand.Execute();
                }
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext) { }

        protected override void Search()
        {
            // With no search text, every record is shown. The ready list keeps the upload-date
            // order from the refresh, while the other lists are reordered by SyncedUtc, newest
            // first.
            if (string.IsNullOrEmpty(SearchString))
            {
                UploadedRecords = ShowReadyList
                    ? new ObservableCollection<UploadRecord>(_allRecords)
                    : new ObservableCollection<UploadRecord>(_allRecords.OrderByDescending(c => c.SyncedUtc));
                return;
            }

            // Uppercased once so every comparison is case-insensitive. SearchStringContains
            // expects its second argument to be uppercased already.
            var searchStringUpper = SearchString.ToUpper();

            // A record matches when its full name or collection name contains the text, or its
            // initials equal the text exactly. For example, "ann" matches the full name "Joanna
            // Smith", but "AN" does not match the initials "ANB".
            var result = _allRecords
                .Where(u => SearchStringContains(u.ModInitFullName, searchStringUpper) || u.ModInit.ToUpper() == searchStringUpper || SearchStringContains(u.CollectionName, searchStringUpper));

            UploadedRecords = ShowReadyList
                ? new ObservableCollection<UploadRecord>(result)
                : new ObservableCollection<UploadRecord>(result.OrderByDescending(c => c.SyncedUtc));
        }

        internal static bool SearchStringContains(string value, string contains)
        {
            // Returns false for a null or empty value. Only value is uppercased, so ("Field Team",
            // "TEAM") is true but ("Field Team", "team") is false.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            return value.ToUpper().Contains(contains);
        }

        private DelegateCommand _exportToCsvCommand;
        public DelegateCommand ExportToCsvCommand => _exportToCsvCommand ?? (_exportToCsvCommand = new DelegateCommand(ExecuteExportToCsvCommand));

        /// <summary>
        /// Asks which kinds to export and where to put them, then handles each checked record in
        /// turn. For each one it downloads the change file, converts it if needed and writes one
        /// CSV per chosen kind, and it shows a combined summary at the end.
        /// </summary>
        private async void ExecuteExportToCsvCommand()
        {
            // The handler stays attached for the whole export and is removed in the outer finally,
            // so later progress events no longer change the wait message.
            var progress = new Progress<long>();
            progress.ProgressChanged += ProgressChangedHandler;
            // A fresh token source for each export lets CancelProcess stop this run's downloads.
            _cancellationTokenSource = new CancellationTokenSource();
            try
            {
                var exportDialogResult = _pageDialogService.ShowExportToCsvDialog();
                // Cancelling the dialog ends the export before any folder is asked for.
                if (!exportDialogResult.result)
                {
                    return;
                }

                (bool _, bool accessions, bool items, bool images, bool tasks, bool inspections) = exportDialogResult;

                // The first element of the dialog result repeats its OK flag and is discarded; the
                // other five choose which CSV kinds are written. The start folder is the last one
                // used, or the user's Personal folder if none was saved.
                var startDirectory = string.IsNullOrEmpty(Settings.Default.ExportCsvFolder) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : Settings.Default.ExportCsvFolder;
                var folder = _pageDialogService.SelectExportFolder(startDirectory);

                if (!string.IsNullOrEmpty(folder))
                {
                    // The folder is saved before the selection is checked, so it is remembered
                    // even when nothing is exported.
                    Settings.Default.ExportCsvFolder = folder;
                    Settings.Default.Save();

                    var selected = UploadedRecords.Where(r => r.IsSelected).ToList();
                    if (!selected.Any())
                    {
                        ShowError(Resources.SelectAtLeastOneItemErrorMessage);
                        return;
                    }

                    // The wait message starts at 0 and is updated by ProgressChangedHandler while
                    // files download.
                    using (StartWaiting(string.Format(Resources.DownloadInboxFile, 0)))
                    {
                        // errors and summary are built across all records, and each record adds
                        // its own block of summary lines.
                        var errors = new List<string>();
                        var summary = new StringBuilder();
                        foreach (var selection in selected)
                        {
                            // Both start empty so the finally block can tell whether a file was
                            // produced before a failure.
                            string downloadedFile = string.Empty;
                            string convertedFile = string.Empty;
                            try
                            {
                                _loggingService.Info($"Export to CSV download file");

                                // The token lets CancelProcess abort the download. If the
                                // cancellation surfaces as a TaskCanceledException, the handler
                                // below logs it and ends the export.
                                downloadedFile = await _downloadHandHeldUploadsService.Download(selection, progress, _cancellationTokenSource.Token, false);

                                // An empty path ends the whole export, not just this record. The
                                // finally block still runs, but no summary is shown.
                                if (string.IsNullOrEmpty(downloadedFile))
                                {
                                    return;
                                }

                                // The collection id and the format check are both read from the
                                // downloaded file. Only files flagged by IsVersion5DataChange are
                                // converted before export.
                                var collectionId = _dataChangesConversionService.GetCollectionId(downloadedFile);
                                var needsConversion = _dataChangesConversionService.IsVersion5DataChange(downloadedFile);

                                _loggingService.Info($"Converting file for collection {collectionId}");

                                if (needsConversion)
                                {
                                    var conversionResult = _dataChangesConversionService.Convert(downloadedFile, true);
                                    // A failed conversion shows an error and ends the export, so
                                    // the remaining records are skipped.
                                    if (!conversionResult.result)
                                    {
                                        _loggingService.Info($"Conversion error. {conversionResult.errors}");
                                        _pageDialogService.ShowWindow(Resources.ConversionErrorMessageForExport, Resources.ConversionErrorTitle);
                                        return;
                                    }

                                    convertedFile = conversionResult.filename;
                                }
                                else
                                {
                                    // Unconverted files are exported as downloaded, so
                                    // convertedFile and downloadedFile hold the same path.
                                    convertedFile = downloadedFile;
                                }

                                summary.AppendLine(string.Format(Resources.ExportToCsvSummaryFormat01, selection.CollectionName, selection.ModInitFullName, selection.UploadedDateTime));
                                summary.AppendLine();

                                if (accessions)
                                {
                                    _loggingService.Info($"Export accessions for {selection.RecordUuid}");
                                    // Each record's files are named after its upload time in
                                    // yyyy-MM-dd-HH-mm-ss form, so records from different uploads
                                    // write separate files.
                                    var accessionsCount = _exportToCsvService.WriteAccessionsToCsv(convertedFile, Path.Combine(folder, $"Accessions_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}.csv"),
                                        WhatToExport.All,
                                        collectionId);

                                    // A negative count together with a non-empty LastError is
                                    // recorded as a failure. The count is still written to the log
                                    // and summary unchanged.
                                    if (accessionsCount < 0 && !string.IsNullOrEmpty(_exportToCsvService.LastError))
                                    {
                                        errors.Add(_exportToCsvService.LastError);
                                    }

                                    _loggingService.Info($"Exported {accessionsCount} accessions for {selection.RecordUuid}");

                                    summary.AppendLine(string.Format(Resources.ExportToCsvSummaryFormat02, accessionsCount));
                                }

                                if (items)
                                {
                                    _loggingService.Info($"Export items for {selection.RecordUuid}");
                                    var itemsCount = _exportToCsvService.WriteItemsToCsv(convertedFile, Path.Combine(folder, $"Materials_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}.csv"),
                                        WhatToExport.All,
                                        collectionId);

                                    if (itemsCount < 0 && !string.IsNullOrEmpty(_exportToCsvService.LastError))
                                    {
                                        errors.Add(_exportToCsvService.LastError);
                                    }

                                    _loggingService.Info($"Exported {itemsCount} items for {selection.RecordUuid}");

                                    summary.AppendLine(string.Format(Resources.ExportToCsvSummaryFormat03, itemsCount));
                                }

                                if (images)
                                {
                                    _loggingService.Info($"Export images for {selection.RecordUuid}");
                                    var imagesCount = _exportToCsvService.WriteImagesToCsv(convertedFile, Path.Combine(folder, $"Images_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}.csv"),
                                        selection.CollectionId);

                                    if (imagesCount < 0 && !string.IsNullOrEmpty(_exportToCsvService.LastError))
                                    {
                                        errors.Add(_exportToCsvService.LastError);
                                    }

                                    _loggingService.Info($"Exported {imagesCount} images for {selection.RecordUuid}");

                                    summary.AppendLine(string.Format(Resources.ExportToCsvSummaryFormat04, imagesCount));
                                }

                                if (tasks)
                                {
                                    _loggingService.Info($"Export Tasks for {selection.RecordUuid}");
                                    // Tasks produce two files: the Ticket events, named
                                    // Checklists, and their entries, which a separate call writes.
                                    var ticketsCount = _exportToCsvService.WriteEventsToCsv(convertedFile,
                                        Path.Combine(folder, $"Checklists_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}.csv"),
                                        selection.CollectionId,
                                        EventKind.Ticket);

                                    if (ticketsCount < 0 && !string.IsNullOrEmpty(_exportToCsvService.LastError))
                                    {
                                        errors.Add(_exportToCsvService.LastError);
                                    }

                                    _loggingService.Info($"Exported {ticketsCount} tasks for {selection.RecordUuid}");

                                    summary.AppendLine(string.Format(Resources.ExportToCsvSummaryFormat06, ticketsCount));

                                    _loggingService.Info($"Export Task entries for {selection.RecordUuid}");
                                    // This writer takes the folder and the file name separately
                                    // instead of one combined path.
                                    var ticketEntriesCount = _exportToCsvService.WriteTasksEntriesToCsv(convertedFile,
                                        folder,
                                        $"TaskEntries_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}.csv",
                                        collectionId);

                                    if (ticketEntriesCount < 0 && !string.IsNullOrEmpty(_exportToCsvService.LastError))
                                    {
                                        errors.Add(_exportToCsvService.LastError);
                                    }

                                    _loggingService.Info($"Exported {ticketEntriesCount} task entries for {selection.RecordUuid}");

                                    summary.AppendLine(string.Format(Resources.ExportToCsvSummaryFormat07, ticketEntriesCount));
                                }

                                if (inspections)
                                {
                                    _loggingService.Info($"Export Inspections and entries for {selection.RecordUuid}");
                                    // Only a timestamp is passed as the file name here, and the
                                    // folder is passed separately to the writer.
                                    var assessmentEntriesCount = _exportToCsvService.WriteInspectionEntriesToCsv(convertedFile,
                                        folder,
                                        $"{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}.csv",
                                        selection.CollectionId);

                                    if (assessmentEntriesCount < 0 && !string.IsNullOrEmpty(_exportToCsvService.LastError))
                                    {
                                        errors.Add(_exportToCsvService.LastError);
                                    }

                                    _loggingService.Info($"Exported {assessmentEntriesCount} inspection entries for {selection.RecordUuid}");

                                    summary.AppendLine(string.Format(Resources.ExportToCsvSummaryFormat09, assessmentEntriesCount));
                                }

                                if (errors.Any())
                                {
                                    // Shows the accumulated errors in a window and copies them
                                    // into this record's summary block.
                                    var result = string.Format(Resources.ExportToCsvErrorsFormat, string.Join(Environment.NewLine, errors));
                                    _pageDialogService.ShowWindow(result, Resources.ExportToCsvErrorsTitle);
                                    
                                    summary.AppendLine(string.Format(Resources.ExportToCsvSummaryFormat05, result));
                                }
                                
                                summary.AppendLine();
                            }
                            catch (Microsoft.WindowsAzure.Storage.StorageException)
                            {
                                // A storage error during the download is reported as a deleted
                                // change file, and the export ends.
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
                                // Runs for every record, including on an early return or an
                                // exception, and removes the temporary files. When no conversion
                                // happened, both variables hold the same path, and the second
                                // File.Exists check keeps the file from being deleted twice.
                                _loggingService.Info("Export to CSV finished.");

                                if (!string.IsNullOrEmpty(downloadedFile))
                                {
                                    if (File.Exists(downloadedFile))
                                    {
                                        File.Delete(downloadedFile);
                                    }
                                }

                                if (!string.IsNullOrEmpty(convertedFile) )
                                {
                                    if( File.Exists(convertedFile))
                                    {
                                        File.Delete(convertedFile);
                                    }
                                }
                            }
                        }

                        // Reached only when every selected record was handled without an early
                        // return.
                        _pageDialogService.ShowExportToCsvSummary(summary.ToString(), folder);
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception ends the export and is only logged, not shown to the user.
                _loggingService.Error(e, Resources.JobListErrorExporting);
            }
            finally
            {
                progress.ProgressChanged -= ProgressChangedHandler;
            }
        }

        private void ProgressChangedHandler(object sender, long value)
        {
            // Updates the wait text only when value is a multiple of 10. For example, 30 updates
            // it while 31 is ignored.
            if (value % 10 != 0)
            {
                return;
            }

            WaitMessage = string.Format(Resources.DownloadInboxFile, value);
        }

        private DelegateCommand _showSelectionInfoCommand;
        public DelegateCommand ShowSelectionInfoCommand => _showSelectionInfoCommand ?? (_showSelectionInfoCommand = new DelegateCommand(ExecuteShowSelectionInfoCommand));

        /// <summary>
        /// Shows the server-side summary for one upload only: the oldest checked record by upload
        /// time, even when several are checked.
        /// </summary>
        private async void ExecuteShowSelectionInfoCommand()
        {
            try
            {
                // For example, if uploads from 09:00, 10:00 and 11:00 are all checked, only the
                // 09:00 upload is summarized.
                var selected = UploadedRecords.Where(r => r.IsSelected).OrderBy(r => r.UploadedDateTime).ToList();
                if (!selected.Any())
                {
                    ShowError(Resources.SelectAtLeastOneItemErrorMessage);
                    return;
                }

                using (StartWaiting(Resources.DownloadInboxSummary))
                {
                    UploadSummary uploadSummary = await _downloadHandHeldUploadsService.GetSummary(selected.First().RecordUuid);
                    var summaryResult = new StringBuilder();

                    if (uploadSummary.JobSummary.Any())
                    {
                        summaryResult.AppendLine(Resources.PendingChangesJobSummaryTitle);
                        // Joins the job lines with newlines. Aggregate without a seed throws on an
                        // empty sequence, which is why this only runs when JobSummary has at least
                        // one element.
                        summaryResult.AppendLine(uploadSummary.JobSummary.Aggregate((i, j) => i + Environment.NewLine + j));
                        summaryResult.AppendLine();
                    }

                    summaryResult.AppendLine(Resources.PendingChangesUploadSummaryTitle);
                    // Each category is added only if its list has entries, in the fixed order
                    // below.
                    AddLineConditional(summaryResult, Resources.SummaryNewAccessions, uploadSummary.NewAccessions);
                    AddLineConditional(summaryResult, Resources.SummaryChangedAccessions, uploadSummary.ChangedAccessions);
                    AddLineConditional(summaryResult, Resources.SummaryNewMaterials, uploadSummary.NewMaterials);
                    AddLineConditional(summaryResult, Resources.SummaryChangedMaterials, uploadSummary.ChangedMaterials);
                    AddLineConditional(summaryResult, Resources.SummaryNewImages, uploadSummary.NewImages);
                    AddLineConditional(summaryResult, Resources.SummaryNewChecklists, uploadSummary.NewTickets);
                    AddLineConditional(summaryResult, Resources.SummaryChangedChecklists, uploadSummary.ChangedTickets);
                    AddLineConditional(summaryResult, Resources.SummaryNewChecklistsEntries, uploadSummary.NewTicketEntries);
                    AddLineConditional(summaryResult, Resources.SummaryChangedChecklistEntries, uploadSummary.ChangedTicketEntries);
                    AddLineConditional(summaryResult, Resources.SummaryNewAssessments, uploadSummary.NewAssessments);
                    AddLineConditional(summaryResult, Resources.SummaryChangedAssessments, uploadSummary.ChangedAssessments);
                    AddLineConditional(summaryResult, Resources.SummaryNewAssessmentsEntries, uploadSummary.NewAssessmentEntries);
                    AddLineConditional(summaryResult, Resources.SummaryChangedAssessmentsEntries, uploadSummary.ChangedAssessmentEntries);
                    var result = summaryResult.ToString();
                    // A trailing "Upload Summary" line with nothing after it is removed. If that
                    // leaves an empty string, the empty-summary message is shown instead.
                    var empty = $"Upload Summary{Environment.NewLine}";
                    if (result.EndsWith(empty))
                    {
                        result = result.Substring(0, result.Length - empty.Length);
                    }

                    if (string.IsNullOrEmpty(result))
                    {
                        _pageDialogService.ShowWindow(Resources.SummaryEmpty, Resources.SummaryTitle);
                    }
                    else
                    {
                        _pageDialogService.ShowWindow(result, Resources.SummaryTitle);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is written to the console and rethrown. Because this is an async
                // void method, it is not returned to the command's caller.
                Console.WriteLine(e);
                throw;
            }
        }

        private void AddLineConditional(StringBuilder sb, string title, List<string> list)
        {
            // Null or empty lists add nothing. Otherwise the method adds the title, the list
            // joined with ", " and a blank line, so ["A1","A2"] gives the line "A1, A2".
            if (list == null || !list.Any())
            {
                return;
            }

            sb.AppendLine(title);
            sb.AppendLine(string.Join(", ", list));
            sb.AppendLine();
        }

        private DelegateCommand _showCompareCommand;
        public DelegateCommand ShowCompareCommand => _showCompareCommand ?? (_showCompareCommand = new DelegateCommand(ExecuteShowCompareCommand));

        private void ExecuteShowCompareCommand()
        {
            // Sends the checked records to the compare view in AzureFile mode, along with whether
            // the processed list is showing.
            var selected = UploadedRecords.Where(r => r.IsSelected).ToList();
            if (selected.Count == 0)
            {
                ShowError(Resources.SelectAtLeastOneItemErrorMessage);
                return;
            }

            // Set before navigating, so that OnNavigatedTo on this view redirects to the compare
            // view for as long as it stays set.
            IsComparing = true;
            using (StartWaiting(Resources.LoadingPleaseWait))
            {
                _regionManager.RequestNavigate("ContentRegion", "PendingChangesCompare", new NavigationParameters
                {
                    { "PendingChangeCompareMode", PendingChangesCompareViewModel.PendingChangeCompareMode.AzureFile },
                    { "Selected", selected },
                    { "Processed", ShowProcessedList },
                });
            }
        }

        private DelegateCommand _showCompareFromFileCommand;
        public DelegateCommand ShowCompareFromFileCommand => _showCompareFromFileCommand ?? (_showCompareFromFileCommand = new DelegateCommand(ExecuteShowCompareFromFileCommand));

        private void ExecuteShowCompareFromFileCommand()
        {
            // Compares a file chosen from disk instead of downloaded records; cancelling the file
            // dialog does nothing.
            var filePath = _pageDialogService.SelectUploadFile();

            if (string.IsNullOrEmpty(filePath))
            {
                return;
            }

            IsComparing = true;
            using (StartWaiting(Resources.LoadingPleaseWait))
            {
                _regionManager.RequestNavigate("ContentRegion", "PendingChangesCompare", new NavigationParameters
                {
                    { "PendingChangeCompareMode", PendingChangesCompareViewModel.PendingChangeCompareMode.LocalFile },
                    { "FilePath", filePath },
                    { "Processed", ShowProcessedList },
                });
            }
        }

        private DelegateCommand _exportFromFileCommand;
        public DelegateCommand ExportFromFileCommand => _exportFromFileCommand ?? (_exportFromFileCommand = new DelegateCommand(ExecuteExportFromFileCommand));

        private void ExecuteExportFromFileCommand()
        {
            // Exports every kind from a file chosen on disk without asking which kinds to write,
            // then opens the export folder.
            var uploadFile = _pageDialogService.SelectUploadFile();
            if (string.IsNullOrEmpty(uploadFile))
            {
                return;
            }

            var selectFolder = string.IsNullOrEmpty(Settings.Default.ExportCsvFolder) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : Settings.Default.ExportCsvFolder;
            var exportFolder = _pageDialogService.SelectExportFolder(selectFolder);

            if (string.IsNullOrEmpty(exportFolder))
            {
                return;
            }

            Settings.Default.ExportCsvFolder = exportFolder;
            Settings.Default.Save();

            string convertedFile;
            // The collection id is read before the try block, so an exception from this call is
            // not caught below.
            var collectionId = _dataChangesConversionService.GetCollectionId(uploadFile);
            try
            {
                if (_dataChangesConversionService.IsVersion5DataChange(uploadFile))
                {
                    _loggingService.Info($"Converting file for collection {collectionId}");
                    var conversionResult = _dataChangesConversionService.Convert(uploadFile, true);
                    if (!conversionResult.result)
                    {
                        _loggingService.Info($"Conversion error. {conversionResult.errors}");
                        _pageDialogService.ShowWindow(Resources.ConversionErrorMessageForExport, Resources.ConversionErrorTitle);
                        return;
                    }

                    convertedFile = conversionResult.filename;
                }
                else
                {
                    convertedFile = uploadFile;
                }
            }
            catch
            {
                // Any exception while checking or converting falls back to exporting the original
                // file as it is.
                convertedFile = uploadFile;
            }

            // Each file name takes DateTime.Now when its own line runs, so the timestamps within
            // one export can differ by a second. Unlike the download export, this also writes an
            // Assessments file of Inspection events, and the counts returned are not checked.
            _exportToCsvService.WriteAccessionsToCsv(convertedFile, Path.Combine(exportFolder, $"Accessions_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.csv"), WhatToExport.All, collectionId);
            _exportToCsvService.WriteItemsToCsv(convertedFile, Path.Combine(exportFolder, $"Materials_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.csv"), WhatToExport.All, collectionId);
            _exportToCsvService.WriteImagesToCsv(convertedFile, Path.Combine(exportFolder, $"Images_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.csv"), collectionId);
            _exportToCsvService.WriteEventsToCsv(convertedFile, Path.Combine(exportFolder, $"Checklists_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.csv"), collectionId, EventKind.Ticket);
            _exportToCsvService.WriteEventsToCsv(convertedFile, Path.Combine(exportFolder, $"Assessments_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.csv"), collectionId, EventKind.Inspection);
            _exportToCsvService.WriteTasksEntriesToCsv(convertedFile, exportFolder, $"TaskEntries_{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.csv", collectionId);
            // As in the download export, only a timestamp is used as the file name here.
            _exportToCsvService.WriteInspectionEntriesToCsv(convertedFile, exportFolder, $"{DateTime.Now:yyyy-MM-dd-HH-mm-ss}.csv", collectionId);

            try
            {
                // Starting a folder path opens it in the shell. Any failure is ignored because the
                // files have already been written.
                Process.Start(exportFolder);
            }
            catch
            {
                // ignored
            }
        }

        public async void SetStatusOfSelectedItemToProcessed()
        {
            // Marks SelectedRow, not the checked records, as processed by sending a processing
            // result formatted with the current user's initials. The list is reloaded on success.
            using (StartWaiting(Resources.ManualSetMessage))
            {
                try
                {
                    // The row is copied to a local first so the background call uses the row
                    // selected at the start. A null SelectedRow throws here, and the catch below
                    // shows the error message.
                    var selection = SelectedRow;
                    var setStatusResult = await Task.Run(async () => await _downloadHandHeldUploadsService.SendProcessingResult(selection, selection.CollectionId,
                        Resources.ManualSetFormat.FormatExt(_globalsService.PersInit), true));
                    _pageDialogService.ShowWindow(setStatusResult ? Resources.ManualSetSuccess : Resources.ManualSetError, Resources.ManualSetTitle);

                    // A false result shows the error message and skips the reload.
                    if (setStatusResult)
                    {
                        RefreshUploadsListCommand.Execute();
                    }
                }
                catch (Exception e)
                {
                    _loggingService.Error(e, "Error changing status manually");
                    _pageDialogService.ShowWindow(Resources.ManualSetError, Resources.ManualSetTitle);
                }
            }
        }
    }
}
