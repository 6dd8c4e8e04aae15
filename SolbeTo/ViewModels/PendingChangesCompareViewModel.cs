/*
 * Loads pending changes from one or more uploaded change files, compares each against current
 * database values for review, and submits the chosen ones for import. On navigation the mode
 * parameter picks a path: download every selected upload file to a temp working folder, or read
 * one local file under a placeholder upload record. Either path parses the files into _allChanges
 * on a background task, checks them against the records system database, then fills Changes and
 * the filter lists on the UI thread. _allChanges stays the master list, while Changes is the
 * filtered and sorted view that selection, value panes and the submit checks read. Submission
 * validates the selection, version and credentials. It then deletes unselected records from their
 * files, exports CSV processing units, runs the import directly or through the task scheduler,
 * waits for it, and reads the working folder's log files.
 */
using SolbeTo.Comparison;
using SolbeTo.Internal;
using SolbeTo.Messages;
using SolbeTo.Services;
using TellaZo.DataLayer2.Model;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using static SolbeTo.Properties.Resources;
using static SolbeTo.Services.DatasetServices;

namespace SolbeTo.ViewModels
{
	public class PendingChangesCompareViewModel : BaseViewModel, INavigationAware
	{
		#region Fields

		private readonly ILoggingService _loggingService;
		private readonly IRegionManager _regionManager;
		private readonly IPendingChangesService _pendingChangesService;
		private readonly IPendingChangesCompareService _pendingChangesCompareService;
		private readonly IPageDialogService _pageDialogService;
		private readonly ITaskSchedulerService _taskSchedulerService;
		private readonly IEventAggregator _eventAggregator;
		private readonly IUsersService _usersService;
		private readonly IDatasetServices _datasetServices;
		private readonly ISolrivoVersionService _solrivoVersionService;
		private readonly IGlobalsService _globalsService;
		private readonly IDownloadHandHeldUploadsService _downloadHandHeldUploadsService;
		/// <summary>
		/// Replaced with a new source at the start of each load; CancelProcess cancels whichever
		/// source is current, and its token goes to downloads, CSV export and direct import.
		/// </summary>
		private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

		/// <summary>
		/// Temp folder created per load; it receives downloaded files and export output, and
		/// AllSucceeded reads its *.log files after processing.
		/// </summary>
		private string _workingFolder;
		/// <summary>
		/// In AzureFile mode this is the navigation "Selected" list; in LocalFile mode it holds one
		/// placeholder record.
		/// </summary>
		private List<UploadRecord> _uploadRecords;

		private PendingChangeCompareMode _pendingChangeCompareMode;
		private ObservableCollection<PendingChangeType> _changes = new ObservableCollection<PendingChangeType>();
		private PendingChangeType _selectedChange;
		private ObservableCollection<PendingChangeValue> _currentValues = new ObservableCollection<PendingChangeValue>();
		private ObservableCollection<PendingChangeValue> _newValues = new ObservableCollection<PendingChangeValue>();
		private string _uploadedRecordsTitle = Properties.Resources.UploadedRecords;
		private Brush _uploadedRecordsTitleColor = Brushes.SlateGray;
		private string _changeCount;
		private string _errorCount;
		private bool _showChangesOnly;
		private bool _showImage;
		private byte[] _currentImage;
		private bool _showChangesInfo;
		private bool _allProcessed;
		private bool _showWhatIsVisible;
		private string _showWhatSelection;
		private ObservableCollection<string> _sortByItems;
		private string _sortBy;
		private ObservableCollection<string> _statusItems;
		private string _status;

		private bool _canSubmit;
		private bool _selectAll = true;
		private string _missingMessage;
		private bool _showMissingMessage;
		/// <summary>
		/// True from the start of OnNavigatedTo until the background load's finally block; while
		/// set, FilterAndSort returns at once, so the setters that call it do not rebuild Changes.
		/// </summary>
		private bool _initializing;
		#endregion Fields

		/// <summary>
		/// Holds every parsed change whatever the filters; submission reads selection, processed
		/// state and file paths from here.
		/// </summary>
		private List<PendingChangeType> _allChanges;

		private DelegateCommand _newSelectionCommand;

		/// <summary>
		/// Chooses the loading path in OnNavigatedTo; NotSet loads nothing.
		/// </summary>
		public enum PendingChangeCompareMode
		{
			NotSet,
			AzureFile,
			LocalFile,
		}

		/// <summary>
		/// The fields are set directly rather than through the properties, so neither FilterAndSort
		/// nor NewSelectionCommand runs during construction.
		/// </summary>
		public PendingChangesCompareViewModel(ILoggingService loggingService,
			IRegionManager regionManager,
			IPendingChangesService pendingChangesService,
			IPendingChangesCompareService pendingChangesCompareService,
			IPageDialogService pageDialogService,
			ITaskSchedulerService taskSchedulerService,
			IEventAggregator eventAggregator,
			IUsersService usersService,
			IDatasetServices datasetServices,
			ISolrivoVersionService solrivoVersionService,
			IGlobalsService globalsService,
			IDownloadHandHeldUploadsService downloadHandHeldUploadsService)
		{
			_loggingService = loggingService;
			_regionManager = regionManager;
			_pendingChangesService = pendingChangesService;
			_pendingChangesCompareService = pendingChangesCompareService;
			_pageDialogService = pageDialogService;
			_taskSchedulerService = taskSchedulerService;
			_eventAggregator = eventAggregator;
			_usersService = usersService;
			_datasetServices = datasetServices;
			_solrivoVersionService = solrivoVersionService;
			_globalsService = globalsService;
			_downloadHandHeldUploadsService = downloadHandHeldUploadsService;
			// The changes-only choice is restored from user settings; the sort starts on record
			// type and the status filter on ShowAll.
			_showChangesOnly = Properties.Settings.Default.PendingChangesShowChangesOnly;
			_sortBy = RecordType;
			_status = ShowAll;
		}

		#region Properties

		public ObservableCollection<PendingChangeType> Changes
		{
			get => _changes;
			set => SetProperty(ref _changes, value);
		}

		/// <summary>
		/// Every assignment runs NewSelectionCommand, which reloads the value panes; a null
		/// selection makes it return early, leaving the panes as they were.
		/// </summary>
		public PendingChangeType SelectedChange
		{
			get => _selectedChange;
			set
			{
				SetProperty(ref _selectedChange, value);
				NewSelectionCommand.Execute();
			}
		}

		public ObservableCollection<PendingChangeValue> CurrentValues
		{
			get => _currentValues;
			set => SetProperty(ref _currentValues, value);
		}

		public ObservableCollection<PendingChangeValue> NewValues
		{
			get => _newValues;
			set => SetProperty(ref _newValues, value);
		}

		public string UploadedRecordsTitle
		{
			get => _uploadedRecordsTitle;
			set => SetProperty(ref _uploadedRecordsTitle, value);
		}

		public Brush UploadedRecordsTitleColor
		{
			get => _uploadedRecordsTitleColor;
			set => SetProperty(ref _uploadedRecordsTitleColor, value);
		}

		public string ChangeCount
		{
			get => _changeCount;
			set => SetProperty(ref _changeCount, value);
		}

		public string ErrorCount
		{
			get => _errorCount;
			set => SetProperty(ref _errorCount, value);
		}

		/// <summary>
		/// Re-runs the selection so the value panes are filtered again, then saves the choice for
		/// later sessions.
		/// </summary>
		public bool ShowChangesOnly
		{
			get => _showChangesOnly;
			set
			{
				SetProperty(ref _showChangesOnly, value);
				NewSelectionCommand.Execute();
				Properties.Settings.Default.PendingChangesShowChangesOnly = value;
				Properties.Settings.Default.Save();
			}
		}

		public bool ShowImage
		{
			get => _showImage;
			set => SetProperty(ref _showImage, value);
		}

		public byte[] CurrentImage
		{
			get => _currentImage;
			set => SetProperty(ref _currentImage, value);
		}

		public bool ShowChangesInfo
		{
			get => _showChangesInfo;
			set => SetProperty(ref _showChangesInfo, value);
		}

		/// <summary>
		/// Pushes the value to each item in Changes, the filtered view only; changes hidden by the
		/// filters keep their own IsSelected.
		/// </summary>
		public bool SelectAll
		{
			get => _selectAll;
			set
			{
				SetProperty(ref _selectAll, value);
				foreach (var item in Changes)
				{
					item.IsSelected = value;
				}
			}
		}

		public bool AllProcessed
		{
			get => _allProcessed;
			set => SetProperty(ref _allProcessed, value);
		}

		public bool ShowWhatIsVisible
		{
			get => _showWhatIsVisible;
			set => SetProperty(ref _showWhatIsVisible, value);
		}

		private ObservableCollection<string> _showWhatItems = new ObservableCollection<string>();
		public ObservableCollection<string> ShowWhatItems
		{
			get => _showWhatItems;
			set => SetProperty(ref _showWhatItems, value);
		}

		/// <summary>
		/// Each of the three filter and sort setters rebuilds Changes through FilterAndSort.
		/// </summary>
		public string ShowWhatSelection
		{
			get => _showWhatSelection;
			set
			{
				SetProperty(ref _showWhatSelection, value);
				FilterAndSort();
			}
		}

		public ObservableCollection<string> SortByItems
		{
			get => _sortByItems;
			set => SetProperty(ref _sortByItems, value);
		}

		public string SortBy
		{
			get => _sortBy;
			set
			{
				SetProperty(ref _sortBy, value);
				FilterAndSort();
			}
		}

		public ObservableCollection<string> StatusItems
		{
			get => _statusItems;
			set => SetProperty(ref _statusItems, value);
		}

		public string Status
		{
			get => _status;
			set
			{
				SetProperty(ref _status, value);
				FilterAndSort();
			}
		}

		public bool CanSubmit
		{
			get => _canSubmit;
			set => SetProperty(ref _canSubmit, value);
		}

		#endregion Properties

		/// <summary>
		/// Rebuilds Changes from _allChanges: filter by record type, then by status, mark the items
		/// selected, select the first, then apply the chosen sort order.
		/// </summary>
		private void FilterAndSort()
		{
			if (_initializing)
			{
				return;
			}
			// Anything other than ShowAll keeps only changes whose RecordType equals the
			// selection; both branches order by Identifier first.
			var sorted = ShowWhatSelection == ShowAll
				? _allChanges.OrderBy(c => c.Identifier).ToList()
				: _allChanges.Where(c => c.RecordType == ShowWhatSelection).OrderBy(c => c.Identifier).ToList();
			if (Status != ShowAll)
			{
				sorted = sorted.Where(c => c.Status == Status).ToList();
			}
			if (ShowWhatSelection == ShowAll)
			{
				foreach (var pendingChange in sorted)
				{
					pendingChange.IsSelected = true;
				}
			}
			else
			{
				foreach (var pendingChange in sorted)
				{
					pendingChange.IsSelected = (pendingChange.RecordType == ShowWhatSelection);
				}
			}

			// The title is set from the new view before selection, so the count reflects the
			// filtered list.
			Changes = new ObservableCollection<PendingChangeType>(sorted);
			SetUploadedRecordsTitle();
			if (Changes.Any())
			{
				// Selecting the first item reloads its values; SelectAll then marks every
				// displayed item selected.
				SelectedChange = Changes.First();
				SelectAll = true;
			}
			else
			{
				SelectedChange = null;
				SelectAll = false;
			}

			// OrderBy is stable, so items with equal keys keep the Identifier order from above;
			// two changes of the same record type stay in Identifier order.
			if (SortBy == Properties.Resources.Changes)
			{
				Changes = new ObservableCollection<PendingChangeType>(Changes.OrderBy(c => c.Update));
			}
			if (SortBy == UploadedCollection)
			{
				Changes = new ObservableCollection<PendingChangeType>(Changes.OrderBy(c => c.CollectionId));
			}
			if (SortBy == RecordType)
			{
				Changes = new ObservableCollection<PendingChangeType>(Changes.OrderBy(c => c.RecordType));
			}
			if (SortBy == Identifier)
			{
				Changes = new ObservableCollection<PendingChangeType>(Changes.OrderBy(c => c.Identifier));
			}
			if (SortBy == SyncedBy)
			{
				Changes = new ObservableCollection<PendingChangeType>(Changes.OrderBy(c => c.SentBy));
			}
			if (SortBy == SyncedUtc)
			{
				Changes = new ObservableCollection<PendingChangeType>(Changes.OrderBy(c => c.SentOn));
			}
		}

		/// <summary>
		/// With 12 displayed changes of which 3 are missing, the title is
		/// UploadedRecordsMissingFormat filled with 12 and 3 and drawn red; with none missing it
		/// uses UploadedRecordsFormat with 12 and slate grey. An empty view resets only the text,
		/// not the colour.
		/// </summary>
		private void SetUploadedRecordsTitle()
		{
			if (Changes.None())
			{
				UploadedRecordsTitle = UploadedRecords;
				return;
			}
			UploadedRecordsTitle = Changes.Any(c => c.IsMissing)
				? UploadedRecordsMissingFormat.FormatExt(Changes.Count, Changes.Count(c => c.IsMissing))
				: UploadedRecordsFormat.FormatExt(Changes.Count);
			UploadedRecordsTitleColor = Changes.Any(c => c.IsMissing)
				? Brushes.Red
				: Brushes.SlateGray;
		}

		public string MissingMessage
		{
			get => _missingMessage;
			set => SetProperty(ref _missingMessage, value);
		}

		public bool ShowMissingMessage
		{
			get => _showMissingMessage;
			set => SetProperty(ref _showMissingMessage, value);
		}

		/// <summary>
		/// Async void, so every failure is caught inside the background task; navigation without
		/// parameters loads nothing.
		/// </summary>
		public async void OnNavigatedTo(NavigationContext navigationContext)
		{
			IsCancelled = false;
			if (navigationContext.Parameters.None())
			{
				return;
			}

			// _initializing stays set until the finally block below runs.
			_pendingChangeCompareMode = (PendingChangeCompareMode)navigationContext.Parameters["PendingChangeCompareMode"];

			_initializing = true;
			using (StartWaiting(PendingChangesStartingUp))
			{
				// Created before Task.Run, so the Progress instance captures the UI thread's
				// context and raises ProgressChanged there.
				var progress = new Progress<long>();
				await Task.Run(async () =>
				{
					try
					{
						if (_pendingChangeCompareMode == PendingChangeCompareMode.AzureFile)
						{
							await ProcessAzureFiles(navigationContext, progress);
						}
						else if (_pendingChangeCompareMode == PendingChangeCompareMode.LocalFile)
						{
							await ProcessLocalFile(navigationContext, progress);
						}
					}
					catch (SqlException sqlException)
					{
						// A SqlException whose inner Win32Exception has NativeErrorCode 53 shows
						// NetworkError; any SqlException then cancels back to the pending changes
						// page.
						_loggingService.Error(sqlException, "PendingChangesCompareViewModel.OnNavigatedTo");
						UiHelpers.RunOnUi(() =>
						{
							if (sqlException.InnerException is Win32Exception win32Exception && win32Exception.NativeErrorCode == 53)
							{
								_pageDialogService.ShowError(NetworkError);
							}

							CancelCommand.Execute();
						});
					}
					catch (Exception exception)
					{
						_loggingService.Error(exception, "PendingChangesCompareViewModel.OnNavigatedTo");
						UiHelpers.RunOnUi(() =>
						{
							// A message containing "(404)" gets DeletedChangeFileMessage2; any
							// other failure shows SubmitChangesErrorsFailed, and both go back.
							_pageDialogService.ShowError(exception.Message.Contains("(404)")
								? DeletedChangeFileMessage2
								: SubmitChangesErrorsFailed);
							CancelCommand.Execute();
						});
					}
					finally
					{
						// Both load paths subscribe the handler, so it is removed here on success
						// and failure alike.
						progress.ProgressChanged -= ProgressChangedHandler;
						_initializing = false;
					}
				});
			}
		}

		/// <summary>
		/// Builds a single placeholder upload record with CollectionId 1 and a fresh Guid as
		/// RecordUuid; GetRecords receives it, and submission later matches changes to upload
		/// records by that RecordUuid.
		/// </summary>
		private async Task<bool> ProcessLocalFile(NavigationContext navigationContext, Progress<long> progress)
		{
			progress.ProgressChanged += ProgressChangedHandler;

			_cancellationTokenSource = new CancellationTokenSource();

			var localUploadRecord = new UploadRecord()
			{
				CollectionId = 1,
				CollectionName = "Collection",
				RecordUuid = Guid.NewGuid().ToString(),
				Processed = new List<LorreLio.AppServer.ServiceModel.Services.ProcessedRecord>(),
			};
			_uploadRecords = new List<UploadRecord> { localUploadRecord };
			_workingFolder = FileHelpers.CreateWorkingTempFolder();
			var changes = await _pendingChangesCompareService.GetRecords(navigationContext.Parameters["FilePath"].ToString(), localUploadRecord);
			_allChanges = new List<PendingChangeType>();
			_allChanges.AddRange(changes.OrderBy(r => r.Identifier));

			UiHelpers.SendWaitMessageToUi(this, PendingChangesMissing);
			// Runs on the background thread over _allChanges before Changes is built from it on
			// the UI thread.
			_pendingChangesCompareService.CheckChangesWithRecordsSystemDatabase(_allChanges);

			UiHelpers.RunOnUi(() =>
			{
				Changes = new ObservableCollection<PendingChangeType>(_allChanges);
				SetUploadedRecordsTitle();
				if (Changes.Any())
				{
					InitialiseLists();

					SelectedChange = Changes.First();
				}
				else
				{
					SelectedChange = null;
					ShowWhatIsVisible = false;
					ShowWhatItems.Clear();
				}

				// When the navigation says "Processed", submit is only enabled while some change
				// is unprocessed; five changes all processed give CanSubmit false. Otherwise
				// submit is always enabled.
				AllProcessed = Changes.All(c => c.IsProcessed);
				if ((bool)navigationContext.Parameters["Processed"])
				{
					CanSubmit = !AllProcessed;
				}
				else
				{
					CanSubmit = true;
				}
				FilterAndSort();
			});
			return true;
		}

		/// <summary>
		/// Downloads one file per selected upload record, one after another, into the working
		/// folder, then parses them all; cancellation is checked after each download.
		/// </summary>
		private async Task<bool> ProcessAzureFiles(NavigationContext navigationContext, Progress<long> progress)
		{
			_uploadRecords = (List<UploadRecord>)navigationContext.Parameters["Selected"];

			progress.ProgressChanged += ProgressChangedHandler;

			_cancellationTokenSource = new CancellationTokenSource();

			var downloadedFiles = new List<(string FilePath, UploadRecord Record)>();
			_workingFolder = FileHelpers.CreateWorkingTempFolder();
			try
			{
				UiHelpers.SendWaitMessageToUi(this, PendingChangesDownloadingChange);
				foreach (var selection in _uploadRecords)
				{
					var downloadedFile = await _pendingChangesCompareService.DownloadDataChange(_workingFolder, selection, progress, _cancellationTokenSource.Token);

					// An empty path ends the whole load here with true: no file is parsed and the
					// UI lists are not refreshed.
					if (string.IsNullOrEmpty(downloadedFile))
					{
						// ignore
						return true;
					}
					downloadedFiles.Add((downloadedFile, selection));
					// The file just downloaded is already listed; on cancel the page navigates
					// back and returns false.
					if (IsCancelled)
					{
						GoBack();
						return false;
					}
				}
			}
			catch (WebException webException)
			{
				// A 404 gets its own message here. Other web errors go on to the caller, which
				// tells of them and goes back, so an incomplete set of files is never analyzed.
				if (webException.Message.Contains("(404)"))
				{
					UiHelpers.RunOnUi(() =>
					{
						_pageDialogService.ShowError(BlobNotFoundError);
					});
					return false;
				}

				// Any non-404 web error reaches OnNavigatedTo, which shows
				// SubmitChangesErrorsFailed and cancels.
				throw;
			}

			UiHelpers.SendWaitMessageToUi(this, PendingChangesLoadingIndexes);
			// Indexes are loaded once, before any downloaded file is parsed.
			_pendingChangesCompareService.LoadIndexes();

			_allChanges = new List<PendingChangeType>();
			var counter = 1;
			var count = downloadedFiles.Count;
			foreach (var (downloadedFile, selectedRecord) in downloadedFiles)
			{
				// The counter gives the position among the downloads, so the second of three files
				// reports 2 and 3.
				UiHelpers.SendWaitMessageToUi(this, PendingChangesAnalyzeDownload.FormatExt(selectedRecord.Changes, selectedRecord.ModInitFullName, counter, count));
				var changes = await _pendingChangesCompareService.GetRecords(downloadedFile, selectedRecord);
				_allChanges.AddRange(changes.OrderBy(r => r.Identifier));
				counter++;
			}
			UiHelpers.SendWaitMessageToUi(this, PendingChangesMissing);
			_pendingChangesCompareService.CheckChangesWithRecordsSystemDatabase(_allChanges);

			UiHelpers.RunOnUi(() =>
			{
				Changes = new ObservableCollection<PendingChangeType>(_allChanges);
				SetUploadedRecordsTitle();
				if (Changes.Any())
				{
					InitialiseLists();
					SelectedChange = Changes.First();
				}
				else
				{
					SelectedChange = null;
					ShowWhatIsVisible = false;
					ShowWhatItems.Clear();
				}

				// Same rule as the local path: with "Processed" set, submit stays on only if some
				// change is still unprocessed.
				AllProcessed = Changes.All(c => c.IsProcessed);
				if ((bool)navigationContext.Parameters["Processed"])
				{
					CanSubmit = !AllProcessed;
				}
				else
				{
					CanSubmit = true;
				}
				FilterAndSort();
			});
			return true;
		}

		/// <summary>
		/// With record types Item and Accession found, ShowWhatItems becomes ShowAll, Accession,
		/// Item; the sort list and status list are fixed.
		/// </summary>
		private void InitialiseLists()
		{
			ShowWhatIsVisible = true;
			// Setting ShowWhatSelection calls FilterAndSort, which does nothing while
			// _initializing is set.
			ShowWhatSelection = ShowAll;
			var recordTypes = _allChanges.Select(e => e.RecordType).Distinct().OrderBy(c => c).ToList();
			recordTypes.Insert(0, ShowAll);
			ShowWhatItems = new ObservableCollection<string>(recordTypes);
			SortByItems = new ObservableCollection<string>(new List<string>
			{
				RecordType,
				Properties.Resources.Changes,
				UploadedCollection,
				Identifier,
				SyncedBy,
				SyncedUtc,
			});
			StatusItems = new ObservableCollection<string>(new List<string>
			{
				ShowAll,
				Ready,
				Processed,
				Missing,
			});
		}

		/// <summary>
		/// Returning true lets Prism reuse an existing instance, so fields from an earlier
		/// comparison remain until a new load overwrites them.
		/// </summary>
		public bool IsNavigationTarget(NavigationContext navigationContext) => true;

		public void OnNavigatedFrom(NavigationContext navigationContext)
		{
		}

		public DelegateCommand NewSelectionCommand => _newSelectionCommand ?? (_newSelectionCommand = new DelegateCommand(ExecuteNewSelectionCommand));

		/// <summary>
		/// Async void; a New change shows only its new values, while any other change loads current
		/// and new values for its file's database version and marks the differing pairs.
		/// </summary>
		private async void ExecuteNewSelectionCommand()
		{
			if (SelectedChange == null)
			{
				return;
			}
			using (StartWaiting(LoadingPleaseWait))
			{
				if (SelectedChange.Update == New)
				{
					var version = await _datasetServices.GetDatabaseVersionAsync(SelectedChange.FilePath);
					var result = await _pendingChangesCompareService.GetNewValues(SelectedChange, version);
					CurrentValues.Clear();
					NewValues = new ObservableCollection<PendingChangeValue>(result);
				}
				else
				{
					var version = await _datasetServices.GetDatabaseVersionAsync(SelectedChange.FilePath);
					var currentValues = await _pendingChangesCompareService.GetCurrentValues(SelectedChange, version);
					var newValues = await _pendingChangesCompareService.GetNewValues(SelectedChange, version);

					foreach (var currentValue in currentValues)
					{
						// Pairs by Name only with a new value that differs as a string; if none
						// differs, the current value stays unmarked.
						var newValue = newValues.FirstOrDefault(c => c.Name == currentValue.Name && c.Value != currentValue.Value);
						// Values that both parse as numbers and differ by less than 1e-17 are
						// skipped; "1.0" against "1" gives a difference of 0 and is not marked.
						if (double.TryParse(newValue?.Value, out var resultNewValue) &&
							double.TryParse(currentValue?.Value, out var resultCurrentValue))
						{
							if (Math.Abs(resultNewValue - resultCurrentValue) < 1e-17)
							{
								continue;
							}
						}

						if (newValue != null)
						{
							// The new side is flagged as an error when it equals ErrorValue; if
							// the current side equals ErrorValue, neither side counts as changed.
							newValue.IsError = newValue.Value == ErrorValue;
							newValue.IsChanged = true;
							if (currentValue != null)
							{
								currentValue.IsError = currentValue.Value == ErrorValue;
								if (currentValue.IsError)
								{
									currentValue.IsChanged = false;
									newValue.IsChanged = false;
								}
								else
								{
									currentValue.IsChanged = true;
								}
							}
						}
					}

					// Filtering follows the marking, so the counts below only see marked values.
					if (ShowChangesOnly)
					{
						currentValues = currentValues.Where(c => c.IsChanged).ToList();
						newValues = newValues.Where(c => c.IsChanged).ToList();
					}

					CurrentValues = new ObservableCollection<PendingChangeValue>(currentValues);
					NewValues = new ObservableCollection<PendingChangeValue>(newValues);

					// Changes are counted on the current side and errors on the new side; 3 marked
					// values give ChangeCountFormat with 3, and no errors leaves ErrorCount empty.
					var changeCount = currentValues.Count(c => c.IsChanged);
					if (changeCount == 1)
					{
						ChangeCount = SingleChangeCount;
					}

					if (changeCount > 1)
					{
						ChangeCount = ChangeCountFormat.FormatExt(changeCount);
					}

					if (changeCount == 0)
					{
						ChangeCount = NoChanges;
					}

					var errorCount = newValues.Count(c => c.IsError);
					if (errorCount == 1)
					{
						ErrorCount = SingleErrorCount;
					}

					if (errorCount > 1)
					{
						ErrorCount = ErrorCountFormat.FormatExt(errorCount);
					}

					if (errorCount == 0)
					{
						ErrorCount = string.Empty;
					}
				}

				// Change info is shown only for Update changes, and a missing record hides it in
				// favour of its missing message.
				ShowChangesInfo = SelectedChange.Update == Update;
				if (SelectedChange.IsImage)
				{
					ShowImage = true;
					CurrentImage = SelectedChange.ImageBytes;
				}
				else
				{
					ShowImage = false;
					CurrentImage = null;
				}
				if (SelectedChange.IsMissing)
				{
					MissingMessage = SelectedChange.MissingMessage;
					ShowMissingMessage = true;
					ShowChangesInfo = false;
				}
				else
				{
					MissingMessage = string.Empty;
					ShowMissingMessage = false;
				}
			}
		}

		private DelegateCommand _cancelCommand;

		public DelegateCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(ExecuteCancelCommand));

		/// <summary>
		/// Clears the comparing flag and returns to the pending changes page without the refresh
		/// parameter that GoBack sends.
		/// </summary>
		private void ExecuteCancelCommand()
		{
			PendingChangesViewModel.IsComparing = false;
			_regionManager.RequestNavigate("ContentRegion", "PendingChanges");
		}

		/// <summary>
		/// Only values divisible by 10 update the wait message: 30 updates it, 35 does not.
		/// Dispatcher.Invoke runs the change on the UI thread.
		/// </summary>
		private void ProgressChangedHandler(object sender, long value)
		{
			if (value % 10 != 0)
			{
				return;
			}
			Application.Current.Dispatcher.Invoke(() =>
			{
				WaitMessage = string.Format(DownloadInboxFile, value);
			});
		}

		private DelegateCommand _submitAllChangesCommand;

		public DelegateCommand SubmitAllChangesCommand => _submitAllChangesCommand ?? (_submitAllChangesCommand = new DelegateCommand(ExecuteSubmitAllChangesCommand));

		/// <summary>
		/// Order of steps: IrisBgPath setting, selection checks, version check, credential loop,
		/// selection sync, deletion of unselected records, CSV export, import, wait, log check,
		/// report, then navigation back.
		/// </summary>
		private async void ExecuteSubmitAllChangesCommand()
		{
			// A missing IrisBgPath is filled from FileHelpers.GetIrisPath; if that is empty too,
			// the settings view is opened and nothing is submitted.
			if (string.IsNullOrEmpty(RoamingSettings.Default.IrisBgPath))
			{
				RoamingSettings.Default.IrisBgPath = FileHelpers.GetIrisPath();
				if (string.IsNullOrEmpty(RoamingSettings.Default.IrisBgPath))
				{
					_pageDialogService.ShowError(FillSettingsMessage);
					_eventAggregator.GetEvent<ShowSettingsEvent>().Publish();
					return;
				}
				RoamingSettings.Default.Save();
			}

			var user = string.Empty;
			var password = string.Empty;

			// These checks use _allChanges, so changes hidden by the filters count as well.
			if (_allChanges.None(c => c.IsSelected))
			{
				_pageDialogService.ShowWindow(SubmitErrorNothingSelectedMessage, SubmitErrorTitle);
				return;
			}

			if (_allChanges.All(c => c.IsProcessed))
			{
				_pageDialogService.ShowWindow(SubmitErrorAllProcessedMessage, SubmitErrorTitle);
				return;
			}

			// After confirmation, processed changes are deselected so they are not submitted
			// again; declining ends the submit.
			if (_allChanges.Any(c => c.IsProcessed && c.IsSelected))
			{
				if (!_pageDialogService.AsQuestion(SubmitErrorReProcessMessage, SubmitErrorTitle))
				{
					return;
				}

				foreach (var change in _allChanges.Where(c => c.IsProcessed && c.IsSelected))
				{
					change.IsSelected = false;
				}
			}

			var showInvalidLogin = false;
			var showInvalidRole = false;
			var collectionName = string.Empty;
			using (StartWaiting(PendingChangesAuthenticating))
			{
				// If the version check warns, the user may open the download page, which also
				// shuts the application down; either way nothing is submitted.
				var response = await _solrivoVersionService.CanRunThisVersion();
				if (response.ShowUpgradeLimitFuncWarning)
				{
					if (MessageBox.Show(VersionUpgradeLimitFuncWarningMessage, VersionUpgradeLimitFuncWarningTitle, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					{
						Process.Start("https://www.vendor.example/downloads/");
						Application.Current.Shutdown();
					}

					return;
				}

				bool result;
				// Repeats until the credentials pass and the user may import into the collection
				// of every selected displayed change; the next dialog flags a bad login or a
				// missing role. Cancelling the dialog or a missing Iris install ends the submit.
				do
				{
					if (!IrisIsInstalled())
					{
						_pageDialogService.Show(IrisBgMissingMessage, GlobalExceptionTitle);
						return;
					}
					var (ok, userName, pass, remember) = _pageDialogService.AskForCredentials(showInvalidLogin, showInvalidRole, collectionName);
					if (!ok)
					{
						return;
					}

					// Runs before the credential test so the Iris path fits the server schema
					// version.
					FixUpgradeFromDifoToCorema();

					result = PendingChangesHelper.TestCredentials(userName, pass, _workingFolder, _globalsService, _loggingService);
					if (result)
					{
						foreach (var pendingChange in Changes.Where(c => c.IsSelected))
						{
							if (!_usersService.IsUserAllowedDataImport(userName, pendingChange.CollectionId))
							{
								result = false;
								showInvalidRole = true;
								showInvalidLogin = false;
								break;
							}
						}
						user = userName;
						password = pass;
						// Stores the user name and password in settings in the form returned by
						// EncryptString.
						if (remember)
						{
							Properties.Settings.Default.BatchProcessingToken1 = user.EncryptString();
							Properties.Settings.Default.BatchProcessingToken2 = password.EncryptString();
							Properties.Settings.Default.PendingChangesRememberMe = true;
							Properties.Settings.Default.Save();
						}
					}
					else
					{
						showInvalidLogin = true;
						showInvalidRole = false;
					}
				} while (!result);
			}

			try
			{
				using (StartWaiting(PendingChangesStartingUp))
				{
					var summary = new StringBuilder();
					var processingUnits = new List<CsvFileToSubmit>();
					// Each change takes the IsSelected of the displayed change with the same
					// RecordType and Id; changes absent from the filtered view become unselected,
					// so only shown and ticked changes go on.
					foreach (var change in _allChanges)
					{
						var selection = Changes.FirstOrDefault(c => c.RecordType == change.RecordType && c.Id == change.Id);
						if (selection == null)
						{
							change.IsSelected = false;
						}
						else
						{
							change.IsSelected = selection.IsSelected;
						}
					}

					// Unselected records are removed from their change files before the export
					// reads those files.
					foreach (var unselected in _allChanges.Where(c => !c.IsSelected))
					{
						await _pendingChangesCompareService.DeleteRecords(unselected.FilePath, unselected.RecordType, unselected.Id.ToString());
					}

					// In LocalFile mode _uploadRecords holds the placeholder record of the file.
					foreach (var uploadRecord in _uploadRecords)
					{
						var change = Changes.FirstOrDefault(c => c.Record.RecordUuid == uploadRecord.RecordUuid);
						if (change == null)
						{
							continue;
						}

						// A permission failure, or an export that returns false, ends the submit
						// without navigating back.
						if (!_usersService.IsUserAllowedDataImport(user, uploadRecord.CollectionId))
						{
							_pageDialogService.ShowError(SubmitPendingChangesAccessError.FormatExt(uploadRecord.CollectionName));
							return;
						}

						await _downloadHandHeldUploadsService.SetUploadsStatusToProcessing(_uploadRecords);

						var proceed = await _pendingChangesService.ExportToCsv(_workingFolder, uploadRecord, summary,
																						processingUnits, (s) => WaitMessage = s,
																						change.FilePath, change.CollectionId,
																						_cancellationTokenSource.Token);

						if (!proceed)
						{
							return;
						}
					}

					// Invalid units are shown and logged here, but valid units are still processed
					// below.
					if (processingUnits.Any(pu => !pu.IsValid))
					{
						var message = string.Join(Environment.NewLine, processingUnits.Where(pu => !pu.IsValid).Select(pu => pu.Error));

						var logMessage = string.Format(ExportToCsvErrorsFormat, message);
						_pageDialogService.ShowWindow(logMessage, SubmitChangesErrorsTitle);
						_loggingService.Info(message);

						summary.AppendLine(string.Format(ExportToCsvSummaryFormat05, logMessage));
						_loggingService.Info(summary.ToString());
					}

					WaitMessage = SubmitChangesProcessing;
					if (IsCancelled)
					{
						return;
					}

					var taskIdentifier = Guid.NewGuid();

					// True when some unprocessed change is left unselected; two changes, one
					// selected and one neither selected nor processed, make the run partial.
					var partial = _allChanges.Any(c => !c.IsSelected && !c.IsProcessed);

					// The server version is read once and used both to choose the import path and
					// inside the direct import.
					var isVersion441OrLater = IrisDatabaseVersions.IsVersion441OrLater(GetServerSchemaVersion());

					var result = await Task.Run(async () =>
					{
						if (processingUnits.Any(pu => pu.IsValid))
						{
							// The non-short-circuit | evaluates both bools and gives the same
							// result as ||: direct import when the setting is on or the version
							// check passes.
							if (Properties.Settings.Default.DirectDataImport | isVersion441OrLater)
							{
								var success = _pendingChangesService.StartTaskDirectly
								(
									user,
									password,
									processingUnits.ToList(),
									_workingFolder,
									Properties.Settings.Default.PendingChangesAutoCommit,
									taskIdentifier,
									UpdateUi,
									_cancellationTokenSource.Token,
									partial,
									isVersion441OrLater
								);
								if (_pendingChangesService.IsCancelled)
								{
									_pageDialogService.ShowWindow(SubmitCancellationMessage, SubmitCancellationTitle);
									return false;
								}
								if (!success)
								{
									_pageDialogService.ShowError(SubmitErrorMessage);
									return false;
								}
							}
							else
							{
								// The scheduler path registers new entities with all units and
								// changed entities with valid units only, then adds cleanup and
								// commits in the working folder.
								_taskSchedulerService.Start();

								if (processingUnits.Any(p => p.IsValid && p.IsNew))
								{
									_taskSchedulerService.AddScheduleRegistrationForNewEntities
									(
										user,
										password,
										processingUnits.ToList(),
										_workingFolder,
										Properties.Settings.Default.PendingChangesAutoCommit,
										taskIdentifier,
										partial
									);
								}
								if (processingUnits.Any(p => p.IsValid && !p.IsNew))
								{
									_taskSchedulerService.AddScheduleRegistrationForChangedEntities
									(
										user,
										password,
										processingUnits.Where(pu => pu.IsValid).ToList(),
										_workingFolder,
										Properties.Settings.Default.PendingChangesAutoCommit,
										taskIdentifier,
										partial
									);
								}

								_taskSchedulerService.AddCleanupRegistration
								(
									_workingFolder,
									taskIdentifier,
									processingUnits
								);
								_taskSchedulerService.Commit(_workingFolder);
							}

							// Both paths wait for the external processing to end; a false result
							// fails the submit.
							if (!await _pendingChangesService.WaitForExternalProcessingToEnd
							(
								taskIdentifier,
								processingUnits,

								this,
								_workingFolder,
								m => Dispatcher.CurrentDispatcher.Invoke(new Action<string>(UpdateWaitMessage), m)
							))
							{
								return false;
							}
						}
						WaitMessage = ProcessingEnded;
						// With no valid units there is nothing to check and the result is true;
						// otherwise every log file must report success.
						return processingUnits.Any(p => p.IsValid)
							? AllSucceeded(_workingFolder)
							: true;
					});

					// A failed run shows the error and returns before GoBack, so the page stays
					// open.
					if (!result)
					{
						_pageDialogService.ShowError(SubmitErrorMessage);
						return;
					}

					if (processingUnits.Any(pu => !pu.IsValid))
					{
						// Aggregate needs at least one element, which the Any check guarantees.
						var errorReport = processingUnits.Where(pu => !pu.IsValid)
							.Select(pu => pu.FileName + " " + pu.ErrorReport)
							.Aggregate((i, j) => i + Environment.NewLine + j);
						_pageDialogService.ShowWindow(errorReport, SummaryErrorTitle);
					}
					else
					{
						_pageDialogService.ShowWindow(SubmitChangesDoneMessage, SubmitChangesDoneTitle);
					}
				}
			}
			catch (Exception e)
			{
				_loggingService.Error(e, JobListErrorExporting);
				StopWaiting();
				_pageDialogService.ShowError(SubmitErrorMessage);
			}
			GoBack();
		}

		/// <summary>
		/// Either the older Corema path or the current Iris path existing counts as installed.
		/// </summary>
		private bool IrisIsInstalled()
		{
			var irisOldPath = FileHelpers.GetIrisCoremaPath();
			var irisPath = FileHelpers.GetIrisPath();
			return File.Exists(irisOldPath) || File.Exists(irisPath);
		}

		/// <summary>
		/// Only for servers where IsVersion441OrLater holds: an empty IrisBgPath, or one containing
		/// "DIFO" in any letter case, is replaced by the Corema path and saved.
		/// </summary>
		private void FixUpgradeFromDifoToCorema()
		{
			if (!IrisDatabaseVersions.IsVersion441OrLater(GetServerSchemaVersion()))
			{
				return;
			}
			if (string.IsNullOrEmpty(RoamingSettings.Default.IrisBgPath) || RoamingSettings.Default.IrisBgPath.ToUpper().Contains("DIFO"))
			{
				RoamingSettings.Default.IrisBgPath = FileHelpers.GetIrisCoremaPath();
				RoamingSettings.Default.Save();
			}
		}
		private void UpdateUi(string message)
		{
			UiHelpers.SendWaitMessageToUi(this, message);
		}

		/// <summary>
		/// Every *.log file in the working folder must pass ExtractLogResult; a folder with no log
		/// files counts as success.
		/// </summary>
		private bool AllSucceeded(string workingFolder)
		{
			var files = Directory.GetFiles(workingFolder, "*.log");
			foreach (var logFile in files)
			{
				if (!PendingChangesHelper.ExtractLogResult(logFile))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Unlike CancelCommand, this asks the pending changes page to refresh its list.
		/// </summary>
		private void GoBack()
		{
			PendingChangesViewModel.IsComparing = false;
			_regionManager.RequestNavigate("ContentRegion", "PendingChanges", new NavigationParameters { { "Action", "RefreshList" } });
		}

		/// <summary>
		/// Each progress message is also written to the info log.
		/// </summary>
		private void UpdateWaitMessage(string m)
		{
			WaitMessage = m;
			_loggingService.Info(m);
		}

		private DelegateCommand<PendingChangeType> _exportRecordCommand;
		public DelegateCommand<PendingChangeType> ExportRecordCommand => _exportRecordCommand
			?? (_exportRecordCommand = new DelegateCommand<PendingChangeType>(ExecuteExportRecordCommand));

		private void ExecuteExportRecordCommand(PendingChangeType pct)
		{
			_pendingChangesCompareService.ExportChangeToCsv(pct);
		}

		private DelegateCommand<PendingChangeValue> _revertRecordCommand;

		public DelegateCommand<PendingChangeValue> RevertRecordCommand => _revertRecordCommand
			?? (_revertRecordCommand = new DelegateCommand<PendingChangeValue>(ExecuteRevertRecordCommand));

		/// <summary>
		/// Pairs by FieldName with the shown current values; for a New change CurrentValues is
		/// empty, so from is null.
		/// </summary>
		private async void ExecuteRevertRecordCommand(PendingChangeValue value)
		{
			var from = CurrentValues.FirstOrDefault(v => v.FieldName == value.FieldName);

			await _pendingChangesCompareService.RevertChangeToCurrent(SelectedChange, from, value);
		}

		/// <summary>
		/// Also cancels the current token source, stopping downloads, export or direct import that
		/// observe its token.
		/// </summary>
		protected override void CancelProcess()
		{
			base.CancelProcess();
			_cancellationTokenSource.Cancel();
		}

		/// <summary>
		/// Identifiers of non-accession changes are mapped to accessions by the service, merged
		/// with accession identifiers, de-duplicated and sorted, one per line; any exception is
		/// swallowed without a message.
		/// </summary>
		public void CopyAccessionsToClipboard()
		{
			try
			{
				var records = new List<string>();
				records.AddRange(Changes.Where(c => c.RecordType != Accession).Select(c => c.Identifier));

				var accessions = _pendingChangesCompareService.GetAccessionsForItems(records);

				var allAccessions = new List<string>();
				allAccessions.AddRange(Changes.Where(c => c.RecordType == Accession).Select(c => c.Identifier));
				allAccessions.AddRange(accessions);

				Clipboard.SetText(string.Join(Environment.NewLine, allAccessions.Distinct().OrderBy(a => a)));
			}
			catch
			{
				// do nothing
			}
		}

		/// <summary>
		/// Acts on the displayed view only; missing changes hidden by the filters keep their
		/// selection.
		/// </summary>
		public void UnselectMissing()
		{
			foreach (var item in Changes.Where(c => c.IsMissing))
			{
				item.IsSelected = false;
			}
		}
	}
}
