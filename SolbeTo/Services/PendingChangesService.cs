/*
 * Turns the pending changes of one handheld upload into CSV files, feeds them one at a time to
 * external import and helper programs, and reports the outcome per file. ExportToCsv fills a
 * caller-owned list of CsvFileToSubmit units: one unit per written file, plus an error unit
 * whenever the CSV export service reports LastError. StartTaskDirectly then splits that list into
 * new and changed units. It imports the new ones in dependency order (accessions with their items
 * and images, then inspections and their entries, then tasks and their entries) before the changed
 * ones, and stops at the first import whose log reports failure. Every external step is built by
 * IExternalTaskService and run synchronously through RunProcess, which reads _isVersion441OrLater
 * (set by StartTaskDirectly) and numbers its batch scripts with _scriptCounter.
 * WaitForExternalProcessingToEnd separately polls the lock folder for a signal file, turns its
 * JSON records into messages and sends them for the matching uploads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using SolbeTo.Internal;
using SolbeTo.ViewModels;
using TellaZo.DataLayer;
using LorreLio.AppServer.ServiceModel.Transfer;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;
using Newtonsoft.Json;
using SolbeTo.Properties;

namespace SolbeTo.Services
{
	/// <summary>
	/// Besides its injected services, an instance holds two mutable fields that persist across
	/// submissions, so how RunProcess behaves depends on the last StartTaskDirectly call made on
	/// the same instance.
	/// </summary>
	public class PendingChangesService : IPendingChangesService
	{
		private readonly IDownloadHandHeldUploadsService _downloadHandHeldUploadsService;
		private readonly ILoggingService _loggingService;
		private readonly IPageDialogService _pageDialogService;
		private readonly IExportToCsvService _exportToCsvService;
        private readonly IGlobalsService _globalsService;
        /// <summary>
        /// Each helper call hands the service an argument object plus a callback, and every
        /// callback in this class runs the resulting ProcessArgs through RunProcess.
        /// </summary>
        private readonly IExternalTaskService _externalTaskService;
        /// <summary>
        /// Copied from the argument of each StartTaskDirectly call and read by RunProcess. While it
        /// is false, calls to a path containing iristask.exe go through a generated batch file
        /// instead of being started directly; the other helpers are started directly either way.
        /// </summary>
        private bool _isVersion441OrLater = false;
        /// <summary>
        /// Sequence number for generated scripts, formatted with ten digits, so the first one is
        /// script0000000001.bat in the working folder. It only advances when a script is actually
        /// written and is never reset, so numbering continues across submissions and working
        /// folders for the life of the instance.
        /// </summary>
        private int _scriptCounter = 1;

        /// <summary>
        /// Stores the injected services as given, with no null checks.
        /// </summary>
        public PendingChangesService(IDownloadHandHeldUploadsService downloadHandHeldUploadsService, ILoggingService loggingService,  IPageDialogService pageDialogService, IExportToCsvService exportToCsvService, IGlobalsService globalsService, IExternalTaskService externalTaskService)
		{
			_downloadHandHeldUploadsService = downloadHandHeldUploadsService;
			_loggingService = loggingService;
			_pageDialogService = pageDialogService;
			_exportToCsvService = exportToCsvService;
            this._globalsService = globalsService;
            this._externalTaskService = externalTaskService;
		}

		/// <summary>
		/// Export the changes of an upload to CSV.
		/// </summary>
		public async Task<bool> ExportToCsv(string folder, UploadRecord selection, StringBuilder summary, List<CsvFileToSubmit> processingUnits, Action<string> updateWaitMessage, string convertedFilePath, int fileCollectionId, CancellationToken cancellationToken)
		{
			// The summary belongs to the caller. Each export step below appends one count line
			// only when it produced something, so an upload with no changes yields just this
			// header and a blank line.
			summary.AppendLine(string.Format(Properties.Resources.ExportToCsvSummaryFormat01, selection.CollectionName, selection.ModInitFullName, selection.UploadedDateTime));
			summary.AppendLine();

			// One value per export run, embedded in the names of the single-file and new-entity
			// exports, so two runs for uploads with the same UploadedDateTime down to the second
			// still produce different file names. The entry exports do not use it; they pass a
			// #GUID# token in the name to the writer instead.
			var discriminator = Guid.NewGuid().ToString();

			// The exports run strictly one after another and append to the list in this order.
			// ProcessChangedEntities later imports changed units in the same sequence: accessions,
			// items, images, tasks, task entries, inspections, inspection entries. Cancellation is
			// only checked between steps, so a started export is not interrupted, and an early
			// false leaves the files and units written so far in place.
			await ExportNewAccessionsToCsv(folder, selection, summary, processingUnits, discriminator, convertedFilePath, fileCollectionId, updateWaitMessage);
			if (cancellationToken.IsCancellationRequested) return false;
			await ExportAccessionsToCsv(folder, selection, summary, processingUnits, discriminator, convertedFilePath, fileCollectionId, updateWaitMessage);
			if (cancellationToken.IsCancellationRequested) return false;
			await ExportNewItemsToCsv(folder, selection, summary, processingUnits, discriminator, convertedFilePath, fileCollectionId, updateWaitMessage);
			if (cancellationToken.IsCancellationRequested) return false;
			await ExportItemsToCsv(folder, selection, summary, processingUnits, discriminator, convertedFilePath, fileCollectionId, updateWaitMessage);
			if (cancellationToken.IsCancellationRequested) return false;
			await ExportImagesToCsv(folder, selection, summary, processingUnits, discriminator, convertedFilePath, fileCollectionId, updateWaitMessage);
			if (cancellationToken.IsCancellationRequested) return false;
			await ExportNewTasksToCsv(folder, selection, summary, processingUnits, discriminator, convertedFilePath, fileCollectionId, updateWaitMessage);
			if (cancellationToken.IsCancellationRequested) return false;
			await ExportNewTaskEntriesToCsv(folder, selection, summary, processingUnits, convertedFilePath, fileCollectionId, updateWaitMessage);
			if (cancellationToken.IsCancellationRequested) return false;
			await ExportTasksToCsv(folder, selection, summary, processingUnits, discriminator, convertedFilePath, fileCollectionId, updateWaitMessage);
			if (cancellationToken.IsCancellationRequested) return false;
			await ExportTaskEntriesToCsv(folder, selection, summary, processingUnits, convertedFilePath, fileCollectionId, updateWaitMessage);
			if (cancellationToken.IsCancellationRequested) return false;
			await ExportNewInspectionsToCsv(folder, selection, summary, processingUnits, discriminator, convertedFilePath, fileCollectionId, updateWaitMessage);
			if (cancellationToken.IsCancellationRequested) return false;
			await ExportNewInspectionEntriesToCsv(folder, selection, summary, processingUnits, convertedFilePath, fileCollectionId, updateWaitMessage);
			if (cancellationToken.IsCancellationRequested) return false;
			await ExportInspectionsToCsv(folder, selection, summary, processingUnits, discriminator, convertedFilePath, fileCollectionId, updateWaitMessage);
			if (cancellationToken.IsCancellationRequested) return false;
			await ExportInspectionEntriesToCsv(folder, selection, summary, processingUnits, convertedFilePath, fileCollectionId, updateWaitMessage);
			if (cancellationToken.IsCancellationRequested) return false;

			// Stamped on every unit, error units included, but only when all exports completed.
			// The fix steps later pass it from the unit as SqliteDbPath, so units from a cancelled
			// export would lack it.
			foreach (var item in processingUnits)
			{
				item.ConvertedFilePath = convertedFilePath;
			}

			return true;
		}

		/// <summary>
		/// Add CSV files for inspection entries to export.
		/// </summary>
		private async Task ExportInspectionEntriesToCsv(string folder, UploadRecord selection, StringBuilder summary, List<CsvFileToSubmit> processingUnits, string convertedFile, int fileCollectionId, Action<string> updateWaitMessage)
		{
			// Shows the same progress text as ExportNewInspectionEntriesToCsv, because both use
			// the AssessmentEntries label.
			updateWaitMessage.Invoke(string.Format(SolbeTo.Properties.Resources.SubmitChangesOngoingFormat, SolbeTo.Properties.Resources.AssessmentEntries));

			_loggingService.Info("Submit inspections entries for " + selection.RecordUuid);
			// Entries may be split over several files, so the writer gets the folder and a name
			// pattern and returns the list of paths it wrote; false selects entries of existing
			// inspections. The time part of the name is the upload time as
			// year-month-day-hour-minute-second, separated by dashes.
			var inspectionFilePaths = await Task.Run(() => _exportToCsvService.WriteInspectionEntriesForSubmitChanges(convertedFile, folder, $"INSPECTIONENTRY_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}_#GUID#.csv", selection.RecordUuid, false, fileCollectionId));
			// An empty list adds nothing, so a kind with no entries leaves neither a summary line
			// nor a unit.
			if (inspectionFilePaths.Count > 0)
			{
				_loggingService.Info($"Submitted {inspectionFilePaths.Count} inspection entries for {selection.RecordUuid}");
				summary.AppendLine(string.Format(SolbeTo.Properties.Resources.ExportToCsvSummaryFormat09, inspectionFilePaths.Count));
				// Only the bare file name is kept, because later steps pass it together with the
				// working folder. IsNew stays false, so these units end up in the changed set.
				processingUnits.AddRange(inspectionFilePaths.Select(f => new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = Path.GetFileName(f),
					UploadRecord = selection
				}));
			}

			// LastError lives on the shared export service, so it is read and cleared after each
			// writer call; otherwise the next export step would report the same error again. An
			// error can come alongside written files, giving both file units and an error unit.
			// Error units carry no UploadRecord, and the cleanup record list in StartTaskDirectly
			// leaves such units out.
			if (!string.IsNullOrEmpty(_exportToCsvService.LastError))
			{
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					Error = _exportToCsvService.LastError
				});

				_exportToCsvService.LastError = string.Empty;
			}
		}

		/// <summary>
		/// Add CSV files for inspection entries to export.
		/// </summary>
		private async Task ExportNewInspectionEntriesToCsv(string folder, UploadRecord selection, StringBuilder summary, List<CsvFileToSubmit> processingUnits, string convertedFile, int fileCollectionId, Action<string> updateWaitMessage)
		{
			updateWaitMessage.Invoke(string.Format(SolbeTo.Properties.Resources.SubmitChangesOngoingFormat, SolbeTo.Properties.Resources.AssessmentEntries));

			_loggingService.Info("Submit new inspection entries for " + selection.RecordUuid);
			// Same pattern as for existing entries but with the NEWINSPECTIONENTRY_ prefix; the
			// #GUID# token goes to the writer unchanged.
			var inspectionFile = $"NEWINSPECTIONENTRY_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}_#GUID#.csv";
			// true asks for entries of new inspections. ProcessNewInspectionsAndDependents later
			// looks for an _eventid<id>. part in the returned names to tie each file to its
			// inspection.
			var inspectionFilePaths = await Task.Run(() => _exportToCsvService.WriteInspectionEntriesForSubmitChanges(convertedFile, folder, inspectionFile, selection.RecordUuid, true, fileCollectionId));
			if (inspectionFilePaths.Count > 0)
			{
				_loggingService.Info($"Submitted {inspectionFilePaths.Count} new inspection entries for {selection.RecordUuid}");
				summary.AppendLine(string.Format(SolbeTo.Properties.Resources.ExportToCsvSummaryFormat09, inspectionFilePaths.Count));
				// IsNew routes these units into ProcessNewEntities, where entries are handled only
				// after the new inspections have been imported.
				processingUnits.AddRange(inspectionFilePaths.Select(f => new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = Path.GetFileName(f),
					UploadRecord = selection,
					IsNew = true
				}));
			}

			// Cleared for the same reason as in the other steps; this error unit carries no file
			// name.
			if (!string.IsNullOrEmpty(_exportToCsvService.LastError))
			{
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					Error = _exportToCsvService.LastError
				});

				_exportToCsvService.LastError = string.Empty;
			}
		}

		/// <summary>
		/// Add CSV files for task entries to export.
		/// </summary>
		private async Task ExportTaskEntriesToCsv(string folder, UploadRecord selection, StringBuilder summary, List<CsvFileToSubmit> processingUnits, string convertedFile, int fileCollectionId, Action<string> updateWaitMessage)
		{
			// Unlike most other steps, nothing is logged here before the writer call.
			updateWaitMessage.Invoke(string.Format(SolbeTo.Properties.Resources.SubmitChangesOngoingFormat, SolbeTo.Properties.Resources.ChecklistEntries));
			// false selects entries of tasks that already exist; the writer returns one path per
			// file it created.
			var taskEntryFilePaths = await Task.Run(() => _exportToCsvService.WriteTasksEntriesForSubmitChanges(convertedFile, folder, $"TASKENTRY_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}_#GUID#.csv", selection.RecordUuid, false, fileCollectionId));
			if (taskEntryFilePaths.Count > 0)
			{
				_loggingService.Info($"Submitted changes {taskEntryFilePaths.Count} task entries for {selection.RecordUuid}");
				summary.AppendLine(string.Format(SolbeTo.Properties.Resources.ExportToCsvSummaryFormat07, taskEntryFilePaths.Count));
				// These units keep IsNew false and are imported with the changed set.
				processingUnits.AddRange(taskEntryFilePaths.Select(f => new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = Path.GetFileName(f),
					UploadRecord = selection
				}));
			}

			// Read and cleared so the following export step starts without a stale error; this
			// error unit has no file name.
			if (!string.IsNullOrEmpty(_exportToCsvService.LastError))
			{
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					Error = _exportToCsvService.LastError
				});

				_exportToCsvService.LastError = string.Empty;
			}
		}

		/// <summary>
		/// Add CSV files for tasks to export.
		/// </summary>
		private async Task ExportTasksToCsv(string folder, UploadRecord selection, StringBuilder summary, List<CsvFileToSubmit> processingUnits, string discriminator, string convertedFile, int fileCollectionId, Action<string> updateWaitMessage)
		{
			updateWaitMessage.Invoke(string.Format(SolbeTo.Properties.Resources.SubmitChangesOngoingFormat, SolbeTo.Properties.Resources.Checklists));
			_loggingService.Info("Submit tasks for " + selection.RecordUuid);
			// Changed tasks go into a single file, so the name is complete here, with the run
			// discriminator and extension, and the writer receives the full path.
			var taskFile = $"TASK_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}_{discriminator}.csv";
			// This writer returns the number of tasks written rather than paths. It also takes the
			// upload's CollectionId, where the entry writers take fileCollectionId.
			var taskFileCount = await Task.Run(() => _exportToCsvService.WriteEventsToCsvForPendingChanges(convertedFile, Path.Combine(folder, taskFile), selection.CollectionId, EventKind.Task, selection.RecordUuid));
			// Only a positive count adds a unit, so ProcessChangedEntities never sees this file
			// when no task was written.
			if (taskFileCount > 0)
			{
				_loggingService.Info($"Submitted {taskFileCount} tasks for {selection.RecordUuid}");
				summary.AppendLine(string.Format(SolbeTo.Properties.Resources.ExportToCsvSummaryFormat06, taskFileCount));
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = taskFile,
					UploadRecord = selection
				});
			}

			// The error unit keeps the intended file name so the failure can be tied to its kind.
			if (!string.IsNullOrEmpty(_exportToCsvService.LastError))
			{
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = taskFile,
					Error = _exportToCsvService.LastError
				});

				_exportToCsvService.LastError = string.Empty;
			}
		}

		/// <summary>
		/// Add CSV files for task entries to export.
		/// </summary>
		private async Task ExportNewTaskEntriesToCsv(string folder, UploadRecord selection, StringBuilder summary, List<CsvFileToSubmit> processingUnits, string convertedFile, int fileCollectionId, Action<string> updateWaitMessage)
		{
			// New task entries show the same ChecklistEntries progress text as changed ones.
			updateWaitMessage.Invoke(string.Format(SolbeTo.Properties.Resources.SubmitChangesOngoingFormat, SolbeTo.Properties.Resources.ChecklistEntries));
			// true selects entries of new tasks. ProcessNewTasksAndDependents later matches them
			// to their task by an _eventid<id>. part of the returned names.
			var taskEntryFilePaths = await Task.Run(() => _exportToCsvService.WriteTasksEntriesForSubmitChanges(convertedFile, folder, $"NEWTASKENTRY_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}_#GUID#.csv", selection.RecordUuid, true, fileCollectionId));
			if (taskEntryFilePaths.Count > 0)
			{
				_loggingService.Info($"Submitted {taskEntryFilePaths.Count} new task entries for {selection.RecordUuid}");
				summary.AppendLine(string.Format(SolbeTo.Properties.Resources.ExportToCsvSummaryFormat07, taskEntryFilePaths.Count));
				processingUnits.AddRange(taskEntryFilePaths.Select(f => new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = Path.GetFileName(f),
					UploadRecord = selection,
					IsNew = true
				}));
			}

			// Cleared after reading so the next export starts clean; this error unit has no file
			// name.
			if (!string.IsNullOrEmpty(_exportToCsvService.LastError))
			{
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					Error = _exportToCsvService.LastError
				});

				_exportToCsvService.LastError = string.Empty;
			}
		}

		/// <summary>
		/// Add CSV files for new tasks to export.
		/// </summary>
		private async Task ExportNewTasksToCsv(string folder, UploadRecord selection, StringBuilder summary, List<CsvFileToSubmit> processingUnits, string discriminator, string convertedFile, int fileCollectionId, Action<string> updateWaitMessage)
		{
			updateWaitMessage.Invoke(string.Format(SolbeTo.Properties.Resources.SubmitChangesOngoingFormat, SolbeTo.Properties.Resources.Checklists));
			_loggingService.Info("Submit new tasks for " + selection.RecordUuid);
			// This name is used twice: combined with the folder as the writer's target path, and
			// on failure as the label of the error unit.
			var taskFile = $"NEWTASK_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}_{discriminator}.csv";
			// New tasks can be written to several files, so the writer returns a list of paths.
			// ProcessNewTasksAndDependents reads each task's event details back from its file.
			var taskFilePaths = await Task.Run(() => _exportToCsvService.WriteNewEventsToCsvForPendingChanges(convertedFile, folder, Path.Combine(folder, taskFile), EventKind.Task, selection.RecordUuid, fileCollectionId));
			// An empty list adds no units and no summary line.
			if (taskFilePaths.Any())
			{
				_loggingService.Info($"Submitted {taskFilePaths.Count} new tasks for {selection.RecordUuid}");
				summary.AppendLine(string.Format(SolbeTo.Properties.Resources.ExportToCsvSummaryFormat06, taskFilePaths.Count));
				processingUnits.AddRange(taskFilePaths.Select(f => new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = Path.GetFileName(f),
					UploadRecord = selection,
					IsNew = true
				}));
			}

			// The error unit keeps the intended name, so a failure is reported under NEWTASK_ even
			// when several files were planned.
			if (!string.IsNullOrEmpty(_exportToCsvService.LastError))
			{
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = taskFile,
					Error = _exportToCsvService.LastError
				});

				_exportToCsvService.LastError = string.Empty;
			}
		}

		/// <summary>
		/// Add CSV files for inspections to export.
		/// </summary>
		private async Task ExportInspectionsToCsv(string folder, UploadRecord selection, StringBuilder summary, List<CsvFileToSubmit> processingUnits, string discriminator, string convertedFile, int fileCollectionId, Action<string> updateWaitMessage)
		{
			updateWaitMessage.Invoke(string.Format(SolbeTo.Properties.Resources.SubmitChangesOngoingFormat, SolbeTo.Properties.Resources.Assessments));
			_loggingService.Info("Submit inspections for " + selection.RecordUuid);
			// Changed inspections go into one complete file name, as with changed tasks.
			var inspectionFile = $"INSPECTION_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}_{discriminator}.csv";
			// Shares the event writer with ExportTasksToCsv; EventKind.Inspection selects the
			// kind, and the result is a row count.
			var inspectionFileCount = await Task.Run(() => _exportToCsvService.WriteEventsToCsvForPendingChanges(convertedFile, Path.Combine(folder, inspectionFile), selection.CollectionId, EventKind.Inspection, selection.RecordUuid));
			// A zero count adds no unit, so no empty inspection file is imported.
			if (inspectionFileCount > 0)
			{
				_loggingService.Info($"Submitted {inspectionFileCount} inspections for {selection.RecordUuid}");
				summary.AppendLine(string.Format(SolbeTo.Properties.Resources.ExportToCsvSummaryFormat08, inspectionFileCount));
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = inspectionFile,
					UploadRecord = selection
				});
			}

			// Read and cleared after each writer call so the error is reported only once.
			if (!string.IsNullOrEmpty(_exportToCsvService.LastError))
			{
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = inspectionFile,
					Error = _exportToCsvService.LastError
				});

				_exportToCsvService.LastError = string.Empty;
			}
		}

		/// <summary>
		/// Add CSV files for new inspections to export.
		/// </summary>
		private async Task ExportNewInspectionsToCsv(string folder, UploadRecord selection, StringBuilder summary, List<CsvFileToSubmit> processingUnits, string discriminator, string convertedFile, int fileCollectionId, Action<string> updateWaitMessage)
		{
			updateWaitMessage.Invoke(string.Format(SolbeTo.Properties.Resources.SubmitChangesOngoingFormat, SolbeTo.Properties.Resources.Assessments));
			_loggingService.Info("Submit new inspections for " + selection.RecordUuid);
			// The name gets a .csv extension here, while the new accession and item exports pass a
			// base name without one.
			var inspectionFile = $"NEWINSPECTION_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}_{discriminator}.csv";
			// Returns one path per written file. Entry files for these inspections are matched
			// later by the event id embedded in their names.
			var inspectionFilePaths = await Task.Run(() => _exportToCsvService.WriteNewEventsToCsvForPendingChanges(convertedFile, folder, Path.Combine(folder, inspectionFile), EventKind.Inspection, selection.RecordUuid, fileCollectionId));
			// Each returned file becomes its own new unit, imported one at a time before its
			// entries.
			if (inspectionFilePaths.Any())
			{
				_loggingService.Info($"Submitted {inspectionFilePaths.Count} new inspections for {selection.RecordUuid}");
				summary.AppendLine(string.Format(SolbeTo.Properties.Resources.ExportToCsvSummaryFormat08, inspectionFilePaths.Count));
				processingUnits.AddRange(inspectionFilePaths.Select(f => new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = Path.GetFileName(f),
					UploadRecord = selection,
					IsNew = true
				}));
			}

			// The error unit is labelled with the planned name, not with any file actually
			// written.
			if (!string.IsNullOrEmpty(_exportToCsvService.LastError))
			{
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = inspectionFile,
					Error = _exportToCsvService.LastError
				});

				_exportToCsvService.LastError = string.Empty;
			}
		}

		/// <summary>
		/// Add CSV files for accessions to export.
		/// </summary>
		private async Task ExportAccessionsToCsv(string folder, UploadRecord selection, StringBuilder summary, List<CsvFileToSubmit> processingUnits, string discriminator, string convertedFile, int fileCollectionId, Action<string> updateWaitMessage)
		{
			updateWaitMessage.Invoke(string.Format(SolbeTo.Properties.Resources.SubmitChangesOngoingFormat, SolbeTo.Properties.Resources.Accessions));
			_loggingService.Info("Submit changes accessions for " + selection.RecordUuid);
			// Changed accessions go into a single file named with the run discriminator.
			var accessionFile = $"ACCESSION_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}_{discriminator}.csv";
			// WhatToExport.Changes limits the writer to changed accessions of this upload. The
			// trailing true and 0 are passed as fixed values, and the writer returns a row count.
			var accessionCount = await Task.Run(() => _exportToCsvService.WriteAccessionsToCsv(convertedFile, Path.Combine(folder, accessionFile), WhatToExport.Changes, fileCollectionId, selection.RecordUuid, true, 0));
			// Only a positive count adds a unit, so no empty accession file is imported.
			if (accessionCount > 0)
			{
				_loggingService.Info($"Submitted changes {accessionCount} accessions for {selection.RecordUuid}");
				summary.AppendLine(string.Format(SolbeTo.Properties.Resources.ExportToCsvSummaryFormat02, accessionCount));
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = accessionFile,
					UploadRecord = selection
				});
			}

			// Read and cleared so later export steps do not report this error again.
			if (!string.IsNullOrEmpty(_exportToCsvService.LastError))
			{
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = accessionFile,
					Error = _exportToCsvService.LastError
				});

				_exportToCsvService.LastError = string.Empty;
			}
		}

		/// <summary>
		/// Add CSV files for new accessions to export.
		/// </summary>
		private async Task ExportNewAccessionsToCsv(string folder, UploadRecord selection, StringBuilder summary, List<CsvFileToSubmit> processingUnits, string discriminator, string convertedFile, int fileCollectionId, Action<string> updateWaitMessage)
		{
			updateWaitMessage.Invoke(string.Format(SolbeTo.Properties.Resources.SubmitChangesOngoingFormat, SolbeTo.Properties.Resources.NewAccessions));

			_loggingService.Info("Submit changes, new accessions for " + selection.RecordUuid);
			// The base name has no .csv extension and the folder is passed separately, because the
			// writer makes one file per new accession from it and returns their paths.
			var accessionFile = $"NEWACCESSION_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}_{discriminator}";
			// The returned files are later read one by one with ExtractSingleAccessionDetails, so
			// each is expected to describe a single accession.
			var accessionFilePaths = await Task.Run(() => _exportToCsvService.WriteNewAccessionsToCsv(convertedFile, folder, accessionFile, selection.RecordUuid, fileCollectionId));
			if (accessionFilePaths.Any())
			{
				_loggingService.Info($"Submitted changes, {accessionFilePaths.Count} new accessions for {selection.RecordUuid}");
				summary.AppendLine(string.Format(SolbeTo.Properties.Resources.ExportToCsvSummaryFormat02, accessionFilePaths.Count));
				// Each new accession becomes its own unit, so it can be imported on its own and
				// its new object id looked up before its items.
				processingUnits.AddRange(accessionFilePaths.Select(f => new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = Path.GetFileName(f),
					UploadRecord = selection,
					IsNew = true
				}));
			}

			// The error unit carries the extensionless base name.
			if (!string.IsNullOrEmpty(_exportToCsvService.LastError))
			{
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = accessionFile,
					Error = _exportToCsvService.LastError
				});

				_exportToCsvService.LastError = string.Empty;
			}
		}

		/// <summary>
		/// Add CSV files for items to export.
		/// </summary>
		private async Task ExportItemsToCsv(string folder, UploadRecord selection, StringBuilder summary, List<CsvFileToSubmit> processingUnits, string discriminator, string convertedFile, int fileCollectionId, Action<string> updateWaitMessage)
		{
			updateWaitMessage.Invoke(string.Format(SolbeTo.Properties.Resources.SubmitChangesOngoingFormat, SolbeTo.Properties.Resources.Materials));
			_loggingService.Info("Submit changes items for " + selection.RecordUuid);
			var itemFile = $"ITEM_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}_{discriminator}.csv";
			var itemCount = await Task.Run(() => _exportToCsvService.WriteItemsToCsv(convertedFile, Path.Combine(folder, itemFile), WhatToExport.Changes, fileCollectionId, selection.RecordUuid, true, 0, 0));
			if (itemCount > 0)
			{
				_loggingService.Info($"Submitted changes {itemCount} items for {selection.RecordUuid}");
				summary.AppendLine(string.Format(SolbeTo.Properties.Resources.ExportToCsvSummaryFormat03, itemCount));
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = itemFile,
					UploadRecord = selection
				});
			}

			if (!string.IsNullOrEmpty(_exportToCsvService.LastError))
			{
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = itemFile,
					Error = _exportToCsvService.LastError
				});

				_exportToCsvService.LastError = string.Empty;
			}
		}

		/// <summary>
		/// Add CSV files for items to export.
		/// </summary>
		private async Task ExportNewItemsToCsv(string folder, UploadRecord selection, StringBuilder summary, List<CsvFileToSubmit> processingUnits, string discriminator, string convertedFile, int fileCollectionId, Action<string> updateWaitMessage)
		{
			updateWaitMessage.Invoke(string.Format(SolbeTo.Properties.Resources.SubmitChangesOngoingFormat, SolbeTo.Properties.Resources.NewMaterials));
			_loggingService.Info("Submit changes, new items for " + selection.RecordUuid);
			// Base name only; the writer adds the rest. ProcessNewAccessionsAndDependents later
			// ties each resulting file to its accession by an _objectid<id>_ part of the name, and
			// ProcessNewImages matches images to it through GetObjectId and GetItemNo.
			var itemFile = $"NEWITEM_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}_{discriminator}";
			// Returns one path per written file; an empty list means the upload has no new items.
			var itemFilePaths = await Task.Run(() => _exportToCsvService.WriteNewItemsToCsv(convertedFile, folder, itemFile, selection.RecordUuid, fileCollectionId));
			if (itemFilePaths.Any())
			{
				_loggingService.Info($"Submitted changes, new {itemFilePaths.Count} items for {selection.RecordUuid}");
				summary.AppendLine(string.Format(SolbeTo.Properties.Resources.ExportToCsvSummaryFormat03, itemFilePaths.Count));
				// These units go to the new set and are imported after their accession, or on
				// their own if the accession already existed.
				processingUnits.AddRange(itemFilePaths.Select(f => new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = Path.GetFileName(f),
					UploadRecord = selection,
					IsNew = true
				}));
			}

			// Cleared after reading, as in every export step.
			if (!string.IsNullOrEmpty(_exportToCsvService.LastError))
			{
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = itemFile,
					Error = _exportToCsvService.LastError
				});

				_exportToCsvService.LastError = string.Empty;
			}
		}

		/// <summary>
		/// Add CSV files for images to export.
		/// </summary>
		private async Task ExportImagesToCsv(string folder, UploadRecord selection, StringBuilder summary, List<CsvFileToSubmit> processingUnits, string discriminator, string convertedFile, int fileCollectionId, Action<string> updateWaitMessage)
		{
			updateWaitMessage.Invoke(string.Format(SolbeTo.Properties.Resources.SubmitChangesOngoingFormat, SolbeTo.Properties.Resources.Images));
			_loggingService.Info("Submit changes images for " + selection.RecordUuid);
			// One export covers both new and changed images, so the writer gets a base name and
			// returns pairs rather than plain paths.
			var imageFile = $"IMAGE_{selection.UploadedDateTime:yyyy-MM-dd-HH-mm-ss}_{discriminator}";
			// The two zeros are passed as fixed values.
			var imageFilePaths = await Task.Run(() => _exportToCsvService.WriteImagesToCsvForPendingChanges(convertedFile, folder, imageFile, fileCollectionId, selection.RecordUuid, 0, 0));
			if (imageFilePaths.Any())
			{
				_loggingService.Info($"Submitted changes {imageFilePaths.Count} images for {selection.RecordUuid}");
				summary.AppendLine(string.Format(SolbeTo.Properties.Resources.ExportToCsvSummaryFormat04, imageFilePaths.Count));
				// Item1 is the written path and Item2 decides IsNew, so one upload's images can
				// split between ProcessNewImages and ProcessChangedEntities.
				processingUnits.AddRange(imageFilePaths.Select(f => new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = Path.GetFileName(f.Item1),
					UploadRecord = selection,
					IsNew = f.Item2
				}));
			}

			// Read and cleared after the writer call; the error unit gets the base name.
			if (!string.IsNullOrEmpty(_exportToCsvService.LastError))
			{
				processingUnits.Add(new CsvFileToSubmit
				{
					Collection = fileCollectionId,
					FileName = imageFile,
					Error = _exportToCsvService.LastError
				});

				_exportToCsvService.LastError = string.Empty;
			}
		}

		/// <summary>
		/// Turns the signal file into one message per file and sends it for the matching upload.
		/// Returns false only when nothing is left after removing the marker and line breaks.
		/// </summary>
		private async Task<bool> ProcessSignalFile(List<CsvFileToSubmit> processingUnits, string contents, string signalFilePath)
		{
			// The {FINISHED} marker and the platform line breaks are removed so the remainder is a
			// bare JSON array; a file holding only the marker ends up empty.
			contents = contents.Replace("{FINISHED}", string.Empty);
			contents = contents.Replace(Environment.NewLine, string.Empty).Trim();

			if (string.IsNullOrEmpty(contents))
			{
				_loggingService.Info("ERROR, Signal file is empty.");
				return false;
			}

			// Expects a JSON array of SignalRecord objects. Malformed text throws out of this
			// method and out of WaitForExternalProcessingToEnd.
			var records = JsonConvert.DeserializeObject<List<SignalRecord>>(contents);

			// Records are grouped per change, type and file, and only the first record of a group
			// feeds the message. For example, three records sharing ChangeUuid, Type and FileName
			// yield one message.
			var listOfGroupsPerType = records.GroupBy(r => new { r.ChangeUuid, r.Type, r.FileName })
				.Select(g => new { FileName = g.Key.FileName, Records = g.ToList() });

			foreach (var record in listOfGroupsPerType)
			{
				// Groups are matched to units by exact file name, and the first unit with that
				// name is used; a group whose file is not among the processing units is skipped.
				var unit = processingUnits.FirstOrDefault(p => p.FileName == record.FileName);

				if (unit != null)
				{
					// The upload summary is fetched again for every group, even when several
					// groups belong to the same upload.
					var uploadSummary = await _downloadHandHeldUploadsService.GetSummary(unit.UploadRecord.RecordUuid);

					// A summary with content selects the V2 wording, which lists entity names
					// taken from the summary; otherwise V1 builds the text from the record's own
					// fields.
					var signalMessage = uploadSummary.HasSummary()
						? ComposeSignalMessageV2(record.Records.First(), uploadSummary)
						: ComposeSignalMessageV1(record.Records.First(), uploadSummary);

					// V1 returns an empty string for an unknown type or a formatting failure, and
					// such groups send nothing.
					if (!string.IsNullOrEmpty(signalMessage))
					{
						// The success flag is computed over every record in the file, not just
						// this group, so one failed record marks every message of this signal file
						// as failed.
						await _downloadHandHeldUploadsService.SendProcessingResult(unit.UploadRecord, unit.Collection, signalMessage, records.All(r => r.Succeeded));

						// The signal file is removed after the first message is sent, unless debug
						// mode is on. The contents are already in memory, so later groups are
						// unaffected, and the Exists check turns the repeated delete into a no-op.
						if (!Settings.Default.SettingsDebugMode && File.Exists(signalFilePath))
						{
							File.Delete(signalFilePath);
						}
					}
				}
			}

			// Also true when no group matched any unit.
			return true;
		}

		/// <summary>
		/// Builds the result text from fields of the signal record itself; each type picks its own
		/// resource format and identifier field. Any exception while formatting is logged and
		/// yields an empty string.
		/// </summary>
		private string ComposeSignalMessageV1(SignalRecord record, UploadSummary summary)
		{
			var result = string.Empty;

			try
			{
				switch (record.Type)
				{
					case "ACCESSION":
					{
						// Each format receives job id, a status word, an identifier and a line
						// break. Only JobStatus.NONE reads as None; every other status is shown as
						// Accepted. Aggregate throws on an empty sequence, hence the Any check:
						// changed accessions A, B and C become "A, B, C", and none gives an empty
						// string.
						result = string.Format(Properties.Resources.PendingChangesAccessionResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							summary.ChangedAccessions.Any()
								? summary.ChangedAccessions.Aggregate((i, j) => i + ", " + j)
								: string.Empty,
							Environment.NewLine);
						break;
					}
					// New accessions report the record's AccNoFull rather than a list from the
					// summary.
					case "NEWACCESSION":
					{
						result = string.Format(Properties.Resources.PendingChangesNewAccessionResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							record.AccNoFull,
							Environment.NewLine);
						break;
					}
					// ITEM, NEWITEM and IMAGE all report ItemAccNoFull and differ only in the
					// format resource.
					case "ITEM":
					{
						result = string.Format(Properties.Resources.PendingChangesItemsResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							record.ItemAccNoFull,
							Environment.NewLine);
						break;
					}
					case "NEWITEM":
					{
						result = string.Format(Properties.Resources.PendingChangesNewItemsResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							record.ItemAccNoFull,
							Environment.NewLine);
						break;
					}
					case "IMAGE":
					{
						result = string.Format(Properties.Resources.PendingChangesImagesResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							record.ItemAccNoFull,
							Environment.NewLine);
						break;
					}
					// Task and inspection types, new or changed, report the record's EventId.
					case "TASK":
					{
						result = string.Format(Properties.Resources.PendingChangesTasksResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							record.EventId,
							Environment.NewLine);
						break;
					}
					case "NEWTASK":
					{
						result = string.Format(Properties.Resources.PendingChangesNewTasksResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							record.EventId,
							Environment.NewLine);
						break;
					}
					// Task entries report EventEntryID, while inspection entries further down
					// report InspId.
					case "TASKENTRY":
					{
						result = string.Format(Properties.Resources.PendingChangesTaskEntriesResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							record.EventEntryID,
							Environment.NewLine);
						break;
					}
					case "NEWTASKENTRY":
					{
						result = string.Format(Properties.Resources.PendingChangesNewTaskEntriesResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							record.EventEntryID,
							Environment.NewLine);
						break;
					}
					case "INSPECTION":
					{
						result = string.Format(Properties.Resources.PendingChangesInspectionsResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							record.EventId,
							Environment.NewLine);
						break;
					}
					case "NEWINSPECTION":
					{
						result = string.Format(Properties.Resources.PendingChangesNewInspectionsResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							record.EventId,
							Environment.NewLine);
						break;
					}
					// The type strings are the same words as the file name prefixes written by the
					// export steps, thirteen in all.
					case "INSPECTIONENTRY":
					{
						result = string.Format(Properties.Resources.PendingChangesInspectionEntriesResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							record.InspId,
							Environment.NewLine);
						break;
					}
					case "NEWINSPECTIONENTRY":
					{
						result = string.Format(Properties.Resources.PendingChangesNewInspectionEntriesResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							record.InspId,
							Environment.NewLine);
						break;
					}
				}
			}
			catch (Exception e)
			{
				// Caught so that a bad resource format or a null summary list only loses this
				// message; the caller then sends nothing for the group.
				_loggingService.Error(e, $"Error in ComposeSignalMessageV1");
			}

			return result;
		}

		/// <summary>
		/// Static and without a try block, so unlike V1 an unknown type throws
		/// NotImplementedException, which propagates out of ProcessSignalFile. Every case lists
		/// names from the summary and falls back to PendingChangesNoChanges when the list is empty.
		/// </summary>
		private static string ComposeSignalMessageV2(SignalRecord record, UploadSummary synq41Summary)
		{
			string result;

			switch (record.Type)
			{
				case "ACCESSION":
					{
						// Changed accessions X and Y give "X, Y"; none gives the NoChanges text
						// instead of V1's empty string.
						result = string.Format(Properties.Resources.PendingChangesAccessionResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							synq41Summary.ChangedAccessions.Any()
								? synq41Summary.ChangedAccessions.Aggregate((i, j) => i + ", " + j)
								: Properties.Resources.PendingChangesNoChanges,
							Environment.NewLine);
						break;
					}
				// The new accession list comes from the summary here, not from the record's
				// AccNoFull.
				case "NEWACCESSION":
					{
						result = string.Format(Properties.Resources.PendingChangesNewAccessionResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							synq41Summary.NewAccessions.Any()
								? synq41Summary.NewAccessions.Aggregate((i, j) => i + ", " + j) 
								: Properties.Resources.PendingChangesNoChanges,
							Environment.NewLine);
						break;
					}
				// Items map to the summary's material lists, changed or new.
				case "ITEM":
					{
						result = string.Format(Properties.Resources.PendingChangesItemsResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							synq41Summary.ChangedMaterials.Any()
								? synq41Summary.ChangedMaterials.Aggregate((i, j) => i + ", " + j)
								: Properties.Resources.PendingChangesNoChanges,
							Environment.NewLine);
						break;
					}
				case "NEWITEM":
					{
						result = string.Format(Properties.Resources.PendingChangesNewItemsResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							synq41Summary.NewMaterials.Any()
								? synq41Summary.NewMaterials.Aggregate((i, j) => i + ", " + j)
								: Properties.Resources.PendingChangesNoChanges,
							Environment.NewLine);
						break;
					}
				// IMAGE only lists NewImages; this mapping has no separate list for changed
				// images.
				case "IMAGE":
					{
						result = string.Format(Properties.Resources.PendingChangesImagesResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							synq41Summary.NewImages.Any()
								? synq41Summary.NewImages.Aggregate((i, j) => i + ", " + j) 
								: Properties.Resources.PendingChangesNoChanges,
							Environment.NewLine);
						break;
					}
				// Tasks map to the summary's ticket lists and inspections to its assessment lists,
				// for both the parent and the entry types.
				case "TASK":
					{
						result = string.Format(Properties.Resources.PendingChangesTasksResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							synq41Summary.ChangedTickets.Any()
								? synq41Summary.ChangedTickets.Aggregate((i, j) => i + ", " + j)
								: Properties.Resources.PendingChangesNoChanges,
							Environment.NewLine);
						break;
					}
				case "NEWTASK":
					{
						result = string.Format(Properties.Resources.PendingChangesNewTasksResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							synq41Summary.NewTickets.Any()
								? synq41Summary.NewTickets.Aggregate((i, j) => i + ", " + j) 
								: Properties.Resources.PendingChangesNoChanges,
							Environment.NewLine);
						break;
					}
				case "TASKENTRY":
					{
						result = string.Format(Properties.Resources.PendingChangesTaskEntriesResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							synq41Summary.ChangedTicketEntries.Any()
								? synq41Summary.ChangedTicketEntries.Aggregate((i, j) => i + ", " + j)
								: Properties.Resources.PendingChangesNoChanges,
							Environment.NewLine);
						break;
					}
				case "NEWTASKENTRY":
					{
						result = string.Format(Properties.Resources.PendingChangesNewTaskEntriesResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							synq41Summary.NewTicketEntries.Any()
								? synq41Summary.NewTicketEntries.Aggregate((i, j) => i + ", " + j)
								: Properties.Resources.PendingChangesNoChanges,
							Environment.NewLine);
						break;
					}
				case "INSPECTION":
					{
						result = string.Format(Properties.Resources.PendingChangesInspectionsResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							synq41Summary.ChangedAssessments.Any()
								? synq41Summary.ChangedAssessments.Aggregate((i, j) => i + ", " + j)
								: Properties.Resources.PendingChangesNoChanges,
							Environment.NewLine);
						break;
					}
				case "NEWINSPECTION":
					{
						result = string.Format(Properties.Resources.PendingChangesNewInspectionsResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							synq41Summary.NewAssessments.Any()
								? synq41Summary.NewAssessments.Aggregate((i, j) => i + ", " + j)
								: Properties.Resources.PendingChangesNoChanges,
							Environment.NewLine);
						break;
					}
				case "INSPECTIONENTRY":
					{
						result = string.Format(Properties.Resources.PendingChangesInspectionEntriesResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							synq41Summary.ChangedAssessmentEntries.Any()
								? synq41Summary.ChangedAssessmentEntries.Aggregate((i, j) => i + ", " + j)
								: Properties.Resources.PendingChangesNoChanges,
							Environment.NewLine);
						break;
					}
				case "NEWINSPECTIONENTRY":
					{
						result = string.Format(Properties.Resources.PendingChangesNewInspectionEntriesResultFormat,
							record.JobId,
							record.JobStatus == JobStatus.NONE
								? Properties.Resources.PendingChangesNone
								: Properties.Resources.PendingChangesAccepted,
							synq41Summary.NewAssessmentEntries.Any()
								? synq41Summary.NewAssessmentEntries.Aggregate((i, j) => i + ", " + j)
								: Properties.Resources.PendingChangesNoChanges,
							Environment.NewLine);
						break;
					}
				// Any Type outside the thirteen strings above ends up here.
				default:
					throw new NotImplementedException("ComposeSignalMessageV2");
			}

			return result;
		}

        /// <summary>
        /// Reset at the start of StartTaskDirectly and set only when cancellation is seen there, so
        /// a failed submission leaves it false.
        /// </summary>
        public bool IsCancelled { get; set; }

        /// <summary>
        /// Runs the whole import synchronously: every external step blocks until its process exits,
        /// so the caller is blocked for the whole submission. Returns true only when every new and
        /// changed unit imported with a successful log; on cancellation it returns false without
        /// cleanup.
        /// </summary>
        public bool StartTaskDirectly(string user, string password, 
			IList<CsvFileToSubmit> processingUnit, string workingFolder, 
			bool commitInIris, Guid taskIdentifier, Action<string> updateWaitMessage, 
			CancellationToken cancellationToken, bool partialSubmission, bool isVersion441OrLater)
        {
            IsCancelled = false;
            // Stored before any external step runs, because RunProcess reads it to choose between
            // a batch script and a direct start.
            _isVersion441OrLater = isVersion441OrLater;

            // With the task scheduler available, the password is encrypted by the helper matching
            // the version flag (the Direct variant when it is set), using the database version
            // after RemoveTrailingDotInEncryptPassword. Without it, the plain password is handed
            // to every import.
            var encryptedPassword = Settings.Default.TaskSchedulerAvailable
				? isVersion441OrLater
					? TaskSchedulerService.EncryptPasswordDirect(user, password, workingFolder, IrisDatabaseVersions.RemoveTrailingDotInEncryptPassword(_globalsService.IrisDbVersion), _loggingService) 
					: TaskSchedulerService.EncryptPassword(user, password, workingFolder, IrisDatabaseVersions.RemoveTrailingDotInEncryptPassword(_globalsService.IrisDbVersion), _loggingService)
				: password;

            // count and total only drive the progress text of the changed units. total includes
            // new and error units too, so with 5 new and 3 changed units the changed ones show 1
            // of 8, 2 of 8 and 3 of 8.
            var count = 1;
            var total = processingUnit.Count;

            // Images land on either side according to the flag the image writer returned; error
            // units have IsNew false and fall into the changed list.
            var fileWithNewEntities = processingUnit.Where(f => f.IsNew).ToList();
            var fileWithChangedEntities = processingUnit.Where(f => !f.IsNew).ToList();

			// If new entities fails,, don't send the last files.
			var success = ProcessNewEntities(user, workingFolder, commitInIris, taskIdentifier, fileWithNewEntities, encryptedPassword, updateWaitMessage, cancellationToken, partialSubmission);
			// Cancellation is checked before the result, so a cancelled run sets IsCancelled and
			// skips both the error window and the cleanup.
			if (cancellationToken.IsCancellationRequested)
			{
                IsCancelled = true;
				return false;
			}
			if (!success)
			{
				// On failure the log errors are shown and the cleanup helper runs; changed units
				// are not attempted at all.
				ShowProcessingLogErrors(workingFolder);

                // RecordUuIds joins the upload ids of all units with a pipe. Units sharing an
                // upload repeat its id, and units without an UploadRecord are left out.
                _externalTaskService.Cleanup(new CleanupArgs
                {
                    AppPath = FileHelpers.GetAppManPath(),
                    Identifier = taskIdentifier.ToString(),
                    RecordUuIds = string.Join("|", processingUnit.Where(a => a.UploadRecord != null).Select(a => a.UploadRecord.RecordUuid)),
                    WorkingFolder = workingFolder
                }, pa =>
                {
                    // The lambda receives the ProcessArgs the service builds and runs them through
                    // RunProcess, blocking until cleanup exits.
                    RunProcess(pa, taskIdentifier, "CLEANUP");
                });
                return false;
			}

			// count is passed by value, so the progress of changed units starts at 1.
			success = ProcessChangedEntities(user, workingFolder, commitInIris, taskIdentifier, fileWithChangedEntities, count, total, encryptedPassword, updateWaitMessage, partialSubmission);
			if (cancellationToken.IsCancellationRequested)
			{
                IsCancelled = true;
				return false;
			}
			if (!success)
			{
				// Same failure handling as for new entities: show log errors, clean up, return
				// false.
				ShowProcessingLogErrors(workingFolder);

                _externalTaskService.Cleanup(new CleanupArgs
                {
                    AppPath = FileHelpers.GetAppManPath(),
                    Identifier = taskIdentifier.ToString(),
                    RecordUuIds = string.Join("|", processingUnit.Where(a => a.UploadRecord != null).Select(a => a.UploadRecord.RecordUuid)),
                    WorkingFolder = workingFolder
                }, pa =>
                {
                    RunProcess(pa, taskIdentifier, "CLEANUP");
                });
                return false;
			}

            // Cleanup runs on success too, so every run that is not cancelled ends with the same
            // cleanup step.
            _externalTaskService.Cleanup(new CleanupArgs
            {
                AppPath = FileHelpers.GetAppManPath(),
                Identifier = taskIdentifier.ToString(),
                RecordUuIds = string.Join("|", processingUnit.Where(a => a.UploadRecord != null).Select(a => a.UploadRecord.RecordUuid)),
                WorkingFolder = workingFolder
            }, pa =>
            {
                RunProcess(pa, taskIdentifier, "CLEANUP");
            });
            // The final wait message is only shown on the success path.
            updateWaitMessage.Invoke(Properties.Resources.ProcessingEnded);

			return true;
		}

		/// <summary>
		/// Wait for IrisTask to process the CSV files then return the result.
		/// </summary>
		public async Task<bool> WaitForExternalProcessingToEnd(Guid processId, List<CsvFileToSubmit> processingUnits, ISCancellable cancellable, string workingFolder, Action<string> updateWaitMessage)
		{
			// The signal file is named after the process id in the lock folder, and a companion
			// with .finished appended marks it complete. Both must exist before the contents are
			// read, so the file is not read while only one of the two is there.
			var signalFile = Path.Combine(FileHelpers.GetLockFolder(), processId.ToString());
			var counter = 0;
			var signalFileProcessing = true;
            // Wait for iris task to be finished.
            do
			{
				/* The finished file is created with IrisTask, the processing can't be cancelled there,
				 * so it doesn't matter if the cancellation is iterrupt at this point
				 * Two reasons for that: task time and cancel a long task is still consuming too much server resources.*/
				if (File.Exists(signalFile + ".finished") 
					&& File.Exists(signalFile))
				{
					// Only the .finished marker is deleted here; the signal file itself is removed
					// inside ProcessSignalFile after a message is sent, unless debug mode is on.
					var contents = File.ReadAllText(signalFile);
					signalFileProcessing = await ProcessSignalFile(processingUnits, contents, signalFile);
					FileHelpers.SafeDelete(signalFile + ".finished");
					return signalFileProcessing;
				}
				else
				{
					updateWaitMessage.Invoke(SolbeTo.Properties.Resources.SubmitChangesWaitingToFinish);
					// Polls every 500 ms with no time limit. The loop ends only when the files
					// appear or the cancellable reports cancellation, which is checked after each
					// wait, so at least one look at the files always happens.
					await Task.Delay(500);
					counter++;
					_loggingService.Info("Waiting for the signal file... " + counter);
				}
			} while (!cancellable.IsCancelled);
			_loggingService.Info("Cancelled by user after " + counter + " iterations.");

			return signalFileProcessing;
		}

		/// <summary>
		/// Sequentially process new entities because the correct relations must be established.
		/// </summary>
		private bool ProcessNewEntities(string user, string workingFolder, bool commitInIris, Guid taskIdentifier, IList<CsvFileToSubmit> fileWithNewEntities, string encryptedPassword, Action<string> updateWaitMessage, CancellationToken cancellationToken, bool partialSubmission)
		{
			// The three groups run in this fixed order, and each one stops the chain on its first
			// failure. Cancellation is only checked between groups, so a group already running
			// continues through all its files.
			var accSuccess = ProcessNewAccessionsAndDependents(user, workingFolder, commitInIris, taskIdentifier, fileWithNewEntities, encryptedPassword, updateWaitMessage, partialSubmission);
			if (cancellationToken.IsCancellationRequested) return false;
			if (!accSuccess) return false;

			var inspSuccess = ProcessNewInspectionsAndDependents(user, workingFolder, commitInIris, taskIdentifier, fileWithNewEntities, encryptedPassword, updateWaitMessage, partialSubmission);
			if (cancellationToken.IsCancellationRequested) return false;
			if (!inspSuccess) return false;

			var taskSuccess = ProcessNewTasksAndDependents(user, workingFolder, commitInIris, taskIdentifier, fileWithNewEntities, encryptedPassword, updateWaitMessage, partialSubmission);
			if (cancellationToken.IsCancellationRequested) return false;
			if (!taskSuccess) return false;

			return true;
		}

		private void ShowProcessingLogErrors(string workingFolder)
		{
			// Collects error lines from every .log file in the working folder and shows them in
			// one window, grouped by the prefix of the log's name.
			var errorList = new Dictionary<string, string[]>();

			// All logs in the folder are read, including those of units that succeeded and any
			// left from earlier runs in the same folder.
			foreach (var filePath in Directory.GetFiles(workingFolder, "*.log"))
			{
				var fileName = Path.GetFileName(filePath);
				// The key is the text before the first underscore, so NEWITEM_x.log gives NEWITEM.
				// A log name without an underscore makes IndexOf return -1, and Substring then
				// throws.
				fileName = fileName.Substring(0, fileName.IndexOf('_'));
				var errors = PendingChangesHelper.ExtractLogErrors(filePath);

				if (errors.Any())
				{
					// Errors from several logs with the same prefix are appended under one key.
					errorList[fileName] = errorList.ContainsKey(fileName) ? errorList[fileName].Concat(errors).ToArray() : errors;
				}
			}

			if (errorList.Any())
			{
				var report = new StringBuilder();

				foreach (var error in errorList)
				{
					report.AppendLine(error.Key);
					report.AppendLine(string.Join(Environment.NewLine, error.Value));
				}

				// Nothing is shown when no log contained errors.
				_pageDialogService.ShowWindow(report.ToString(), SolbeTo.Properties.Resources.ApplicationTitle);
			}
		}

		/// <summary>
		/// Imports each new accession, then that accession's new items with their images, and
		/// finally the new items of accessions that already existed. Returns false at the first
		/// failing log, leaving later files unimported.
		/// </summary>
		private bool ProcessNewAccessionsAndDependents(
			string user, string workingFolder, bool commitInIris, Guid taskIdentifier, 
			IList<CsvFileToSubmit> fileWithNewEntities, string encryptedPassword, 
			Action<string> updateWaitMessage, bool partialSubmission)
		{
			foreach (var item in fileWithNewEntities.Where(f => f.IsAccession))
			{
				// sourceAccession.ObjectId is the old id: it is matched in item file names and
				// passed as OldObjectId to the item and image fix steps.
				var sourceAccession = PendingChangesHelper.ExtractSingleAccessionDetails(StringExtensions.CombineExt(workingFolder, item.FileName));
				var message = StringExtensions.FormatExt(Properties.Resources.SubmitChangesOngoingFormat, new object[] { $"{Properties.Resources.Accession} {sourceAccession.AccYear}, {sourceAccession.AccNo}" });
				
				updateWaitMessage.Invoke(message);
				_loggingService.Info(message);
				_loggingService.Info("Sending new accession " + item.FileName);
				
				// Each unit logs to a file named after it, so NEWACCESSION_a.csv logs to
				// NEWACCESSION_a.log in the working folder.
				var accessionLog = Path.GetFileNameWithoutExtension(item.FileName) + ".log";
				// Import runs first, then the analysis step on the same log. The result is then
				// read from that log, because RunProcess does not check exit codes.
				RunImportTaskOutOfProcess(user, workingFolder, commitInIris, taskIdentifier, encryptedPassword, accessionLog, item);
				AnalyzeTaskOutOfProcess(workingFolder, taskIdentifier, item, accessionLog, partialSubmission);

				var success = PendingChangesHelper.ExtractLogResult(Path.Combine(workingFolder, accessionLog));
				if (!success)
				{
					_loggingService.Info($"Failed while processing the accession {sourceAccession.ObjectId} of the upload {item.UploadRecord.RecordUuid}");
					return false;
				}

				// Marked as soon as the log reports success, before the new object id is looked
				// up.
				item.IsProcessed = true;

				// Looks up the object id the new accession received, using its uuid. The item fix
				// step below is given the accession's file name plus .objectid as the file holding
				// that id.
				GetNewObjectIdOutOfProcess(workingFolder, taskIdentifier, sourceAccession.AccUuId, item);

				// Process items of new accessions
				var itemCounter = 1;
				// Items belong to the accession when their file name contains
				// _objectid<ObjectId>_; the trailing underscore keeps id 42 from matching
				// objectid420. This loop does not check IsProcessed.
				foreach (var unitItem in fileWithNewEntities.Where(f => f.IsItem && f.FileName.Contains($"_objectid{sourceAccession.ObjectId}_")))
				{
					message = StringExtensions.FormatExt(Properties.Resources.SubmitChangesOngoingFormat, new object[] { $"{Properties.Resources.Accession} {sourceAccession.AccYear}, {sourceAccession.AccNo}, {Properties.Resources.Material} {itemCounter}" });
					_loggingService.Info(message);

					updateWaitMessage.Invoke(message);

					var itemLog = Path.GetFileNameWithoutExtension(unitItem.FileName) + ".log";
					// The fix step runs before the import and receives the old object id and the
					// .objectid file name, because the accession's new id is only known at this
					// point.
					FixNewItemsOutOfProcess(workingFolder, taskIdentifier, unitItem, sourceAccession.ObjectId.ToString(), item.FileName + ".objectid");
					RunImportTaskOutOfProcess(user, workingFolder, commitInIris, taskIdentifier, encryptedPassword, itemLog, unitItem);
					AnalyzeTaskOutOfProcess(workingFolder, taskIdentifier, unitItem, itemLog, partialSubmission);

					success = PendingChangesHelper.ExtractLogResult(Path.Combine(workingFolder, itemLog));
					if (!success)
					{
						_loggingService.Info($"Failed while processing the item {unitItem.GetItemNo()} of the accession {sourceAccession.ObjectId} of the upload {item.UploadRecord.RecordUuid}");
						return false;
					}

					// Marking it keeps ProcessNewItemsOfExistingAccessions from importing the item
					// a second time.
					unitItem.IsProcessed = true;

					// The new item id is fetched before the item's images, whose fix step is given
					// the item's file name plus .itemid.
					GetNewItemIdOutOfProcess(workingFolder, taskIdentifier, unitItem);
					// Images are handled per item, right after it, so they can refer to both the
					// new item id and the accession's object id file.
					success = ProcessNewImages(user, workingFolder, commitInIris, taskIdentifier, fileWithNewEntities, encryptedPassword, partialSubmission, unitItem, sourceAccession.ObjectId.ToString(), item.FileName + ".objectid", updateWaitMessage);

					if (!success)
					{
						return false;
					}

					itemCounter++;
				}
			}

			// Any new item not claimed by a new accession above is imported next as an item of an
			// existing accession.
			return ProcessNewItemsOfExistingAccessions(user, workingFolder, commitInIris, taskIdentifier, fileWithNewEntities, encryptedPassword, partialSubmission, updateWaitMessage);
		}

		private bool ProcessNewItemsOfExistingAccessions(string user, string workingFolder, bool commitInIris, Guid taskIdentifier, IList<CsvFileToSubmit> fileWithNewEntities, string encryptedPassword, bool partialSubmission, Action<string> updateWaitMessage)
		{
			// Unlike the items of new accessions, these files get no fix step before import.
			foreach (var unitItem in fileWithNewEntities.Where(f => f.IsItem && !f.IsProcessed))
			{
				// The message only goes to the log; the wait text is not updated for these items.
				var message = StringExtensions.FormatExt(Properties.Resources.SubmitChangesOngoingFormat, new object[] { "New " + Properties.Resources.Material + " for the existing accession with objectId " + unitItem.GetObjectId() + ", " + unitItem.GetItemNo() });
				_loggingService.Info(message);

                var itemLog = Path.GetFileNameWithoutExtension(unitItem.FileName) + ".log";
				RunImportTaskOutOfProcess(user, workingFolder, commitInIris, taskIdentifier, encryptedPassword, itemLog, unitItem);
				AnalyzeTaskOutOfProcess(workingFolder, taskIdentifier, unitItem, itemLog, partialSubmission);

				var success = PendingChangesHelper.ExtractLogResult(Path.Combine(workingFolder, itemLog));
				if (!success)
				{
					_loggingService.Info("Failed while processing the item " + unitItem.GetItemNo() + " of the accession " + unitItem.GetObjectId() + " of the upload " + unitItem.UploadRecord.RecordUuid);
					return false;
				}

				// Marked before the item id lookup, as in the accession loop.
				unitItem.IsProcessed = true;

				GetNewItemIdOutOfProcess(workingFolder, taskIdentifier, unitItem);
				var objectId = unitItem.GetObjectId();
				var objectIdFileName = unitItem.FileName + ".existingobjectid";
				
				// The existing object id is written to a .existingobjectid file, so
				// ProcessNewImages gets an object id file in the same form as for a new accession.
				// Old and new object id are the same value here.
				File.WriteAllText(StringExtensions.CombineExt(workingFolder, objectIdFileName), objectId);

				success = ProcessNewImages(user, workingFolder, commitInIris, taskIdentifier, fileWithNewEntities, encryptedPassword, partialSubmission, unitItem, unitItem.GetObjectId(), objectIdFileName, updateWaitMessage);
				if (!success)
				{
					return false;
				}
			}

			return true;
		}

		private bool ProcessNewImages(string user, string workingFolder, bool commitInIris, Guid taskIdentifier, IList<CsvFileToSubmit> fileWithNewEntities, string encryptedPassword, bool partialSubmission, CsvFileToSubmit unitItem, string oldObjectId, string newObjectIdFileName, Action<string> updateWaitMessage)
		{
			// Images belong to the item when GetObjectId and GetItemNo of both units match.
			// Invalid units are skipped, and IsProcessed is not checked.
			var imageUnits = fileWithNewEntities.Where(f => f.IsValid
										&& f.IsImage
										&& f.GetObjectId() == unitItem.GetObjectId()
										&& f.GetItemNo() == unitItem.GetItemNo()).ToList();
			var imageCounter = 1;
			var imageTotal = imageUnits.Count();
			// Imported in descending file name order; the counter only numbers the progress text.
			foreach (var unit in imageUnits.OrderByDescending(i => i.FileName))
			{
				var imgLog = Path.GetFileNameWithoutExtension(unit.FileName) + ".log";
				_loggingService.Info("Processing image " + unit.UploadRecord.RecordUuid + ", " + unit.FileName);
				updateWaitMessage.Invoke(StringExtensions.FormatExt(Properties.Resources.ProcessingImageFormat, new object[] { imageCounter, imageTotal }));

				// Each image goes through the fix step before import, given the item's old object
				// id, the .itemid file named after the item and the object id file of its
				// accession.
				FixImagesOfNewItemsOutOfProcess(workingFolder, taskIdentifier, unit.FileName, unitItem.Collection.ToString(), unitItem.GetItemNo(), unitItem.ConvertedFilePath, oldObjectId, unitItem.FileName + ".itemid", newObjectIdFileName);
				RunImportTaskOutOfProcess(user, workingFolder, commitInIris, taskIdentifier, encryptedPassword, imgLog, unit);
				AnalyzeTaskOutOfProcess(workingFolder, taskIdentifier, unit, imgLog, partialSubmission);

				var success = PendingChangesHelper.ExtractLogResult(Path.Combine(workingFolder, imgLog));
				if (!success)
				{
					_loggingService.Info("Failed while processing the image " + unit.GetItemNo() + " of the accession " + oldObjectId + " of the upload " + unit.UploadRecord.RecordUuid);
					return false;
				}
				// Marking the image lets the caller distinguish imported images from those not
				// reached after a failure.
				unit.IsProcessed = true;
				imageCounter++;
			}

			return true;
		}

		/// <summary>
		/// Same shape as the accession chain: first each new inspection with the new entries naming
		/// its event, then the remaining new entries.
		/// </summary>
		private bool ProcessNewInspectionsAndDependents(string user, string workingFolder, bool commitInIris, Guid taskIdentifier, IList<CsvFileToSubmit> fileWithNewEntities, string encryptedPassword, Action<string> updateWaitMessage, bool partialSubmission)
		{
			foreach (var item in fileWithNewEntities.Where(f => f.IsInspection && f.IsNew && !f.IsProcessed))
			{
				// EventID read here is the id the entry file names refer to. After import the new
				// id is fetched, and the entries are pointed at it through the .eventid file.
				var sourceInspection = PendingChangesHelper.ExtractSingleEventDetails(StringExtensions.CombineExt(workingFolder, item.FileName));
				var message = StringExtensions.FormatExt(Properties.Resources.SubmitChangesOngoingFormat, new object[] { $"{Properties.Resources.Assessment} {sourceInspection.EventName}, {sourceInspection.EventID}" });

				updateWaitMessage.Invoke(message);
				_loggingService.Info(message);

				_loggingService.Info("Sending new inspection " + item.FileName);
				var inspectionLog = Path.GetFileNameWithoutExtension(item.FileName) + ".log";
				RunImportTaskOutOfProcess(user, workingFolder, commitInIris, taskIdentifier, encryptedPassword, inspectionLog, item);
				AnalyzeTaskOutOfProcess(workingFolder, taskIdentifier, item, inspectionLog, partialSubmission);

				var success = PendingChangesHelper.ExtractLogResult(Path.Combine(workingFolder, inspectionLog));
				if (!success)
				{
					_loggingService.Info("Failed while processing the assessment " + sourceInspection.EventName + " of the upload " + item.UploadRecord.RecordUuid);
					return false;
				}

				// Looked up before the entries, because their fix step is given the inspection's
				// file name plus .eventid as the source of the new id.
				GetNewEventIdOutOfProcess(workingFolder, taskIdentifier, item);
				item.IsProcessed = true;

				var entryCounter = 1;
				// The pattern _eventid<id>. needs a dot right after the id, so for event 7 the
				// pattern _eventid7. does not match a file named with _eventid77.
				foreach (var unitEntry in fileWithNewEntities.Where(f => f.IsInspectionEntry && f.IsNew && !f.IsProcessed && f.FileName.Contains($"_eventid{sourceInspection.EventID}.")))
				{
					// The entry message is only logged, not shown in the wait text.
					message = StringExtensions.FormatExt(Properties.Resources.SubmitChangesOngoingFormat, new object[] { $"{Properties.Resources.Assessment} {sourceInspection.EventName}, {Properties.Resources.Entry} {entryCounter}" });
					_loggingService.Info(message);

					var entryLog = Path.GetFileNameWithoutExtension(unitEntry.FileName) + ".log";
					// The fix step receives the old event id and the .eventid file name, and must
					// run before the entry's import.
					FixNewInspectionEntriesOutOfProcess(workingFolder, taskIdentifier, unitEntry, sourceInspection.EventID.ToString(), item.FileName + ".eventid");

					RunImportTaskOutOfProcess(user, workingFolder, commitInIris, taskIdentifier, encryptedPassword, entryLog, unitEntry);
					AnalyzeTaskOutOfProcess(workingFolder, taskIdentifier, unitEntry, entryLog, partialSubmission);

					success = PendingChangesHelper.ExtractLogResult(Path.Combine(workingFolder, entryLog));
					if (!success)
					{
						_loggingService.Info($"Failed while processing a new assessment entry ({entryCounter}) of the assessment {sourceInspection.EventName} of the upload {item.UploadRecord.RecordUuid}");
						return false;
					}

					unitEntry.IsProcessed = true;
					entryCounter++;
				}
			}

			// Second pass over new entries whose inspection was not imported above; these are
			// imported without a fix step.
			foreach (var unitEntry in fileWithNewEntities.Where(f => f.IsInspectionEntry && !f.IsProcessed && f.IsNew))
			{
				var assessments = PendingChangesHelper.ExtractInspectionEntryDetails(StringExtensions.CombineExt(workingFolder, unitEntry.FileName));

				var entryCounter = 1;
				// One entry file can list several events. For each distinct EventID, every still
				// unprocessed entry file naming that event is imported.
				foreach (var sourceInspection in assessments.DistinctBy(p => p.EventID))
				{
					// Where is evaluated lazily, so files marked processed in this inner loop are
					// skipped when the outer loop reaches them, and no file is imported twice.
					foreach (var workUnit in fileWithNewEntities.Where(f => f.IsInspectionEntry && f.IsNew && !f.IsProcessed && f.FileName.Contains($"_eventid{sourceInspection.EventID}.")))
					{
						var message = StringExtensions.FormatExt(Properties.Resources.SubmitChangesOngoingFormat, new object[] { $"{Properties.Resources.Assessment} {sourceInspection.EventID}, {Properties.Resources.Entry} {entryCounter}" });
						_loggingService.Info(message);

						var entryLog = Path.GetFileNameWithoutExtension(workUnit.FileName) + ".log";

						RunImportTaskOutOfProcess(user, workingFolder, commitInIris, taskIdentifier, encryptedPassword, entryLog, workUnit);
						AnalyzeTaskOutOfProcess(workingFolder, taskIdentifier, workUnit, entryLog, partialSubmission);

						var success = PendingChangesHelper.ExtractLogResult(Path.Combine(workingFolder, entryLog));
						if (!success)
						{
							_loggingService.Info($"Failed while processing an assessment entry ({entryCounter}) of the assessment {sourceInspection.EventID} of the upload {unitEntry.UploadRecord.RecordUuid}");
							return false;
						}

						workUnit.IsProcessed = true;
						entryCounter++;
					}
				}
			}

			return true;
		}
		
		/// <summary>
		/// Same two-pass scheme as for inspections, applied to tasks and their entries; here the
		/// entry fix step also receives the collection id.
		/// </summary>
		private bool ProcessNewTasksAndDependents(string user, string workingFolder, bool commitInIris, Guid taskIdentifier, IList<CsvFileToSubmit> fileWithNewEntities, string encryptedPassword, Action<string> updateWaitMessage, bool partialSubmission)
		{
			foreach (var primeEntry in fileWithNewEntities.Where(f => !f.IsProcessed && f.IsTask && f.IsNew))
			{
				// The task's EventID links it to its entry files and is passed as the old event id
				// to their fix step.
				var sourceTask = PendingChangesHelper.ExtractSingleEventDetails(StringExtensions.CombineExt(workingFolder, primeEntry.FileName));
				var message = StringExtensions.FormatExt(Properties.Resources.SubmitChangesOngoingFormat, new object[] { $"{Properties.Resources.Checklists} {sourceTask.EventName}, {sourceTask.EventID}" });
				
				updateWaitMessage.Invoke(message);
				_loggingService.Info(message);

				_loggingService.Info("Sending new task " + primeEntry.FileName);
				var taskLog = Path.GetFileNameWithoutExtension(primeEntry.FileName) + ".log";
				RunImportTaskOutOfProcess(user, workingFolder, commitInIris, taskIdentifier, encryptedPassword, taskLog, primeEntry);
				AnalyzeTaskOutOfProcess(workingFolder, taskIdentifier, primeEntry, taskLog, partialSubmission);

				var success = PendingChangesHelper.ExtractLogResult(Path.Combine(workingFolder, taskLog));
				if (!success)
				{
					_loggingService.Info("Failed while processing the checklist " + sourceTask.EventName + " of the upload " + primeEntry.UploadRecord.RecordUuid);
					return false;
				}

				// Fetched before the entries, whose fix step is given the task's file name plus
				// .eventid.
				GetNewEventIdOutOfProcess(workingFolder, taskIdentifier, primeEntry);
				primeEntry.IsProcessed = true;

				var entryCounter = 1;
				// Same dot-anchored _eventid<id>. match as for inspection entries.
				foreach (var unitEntry in fileWithNewEntities.Where(f => f.IsTaskEntry && !f.IsProcessed && f.IsNew && f.FileName.Contains($"_eventid{sourceTask.EventID}.")))
				{
					message = StringExtensions.FormatExt(Properties.Resources.SubmitChangesOngoingFormat, new object[] { $"{Properties.Resources.Checklist} {sourceTask.EventName}, {Properties.Resources.Entry} {entryCounter}" });
					_loggingService.Info(message);

					var entryLog = Path.GetFileNameWithoutExtension(unitEntry.FileName) + ".log";
					// The collection is passed as a separate argument here, while the inspection
					// fix step takes it from the unit.
					FixNewTaskEntriesOutOfProcess(workingFolder, taskIdentifier, unitEntry, sourceTask.EventID.ToString(), primeEntry.FileName + ".eventid", unitEntry.Collection.ToString());

					RunImportTaskOutOfProcess(user, workingFolder, commitInIris, taskIdentifier, encryptedPassword, entryLog, unitEntry);
					AnalyzeTaskOutOfProcess(workingFolder, taskIdentifier, unitEntry, entryLog, partialSubmission);

					success = PendingChangesHelper.ExtractLogResult(Path.Combine(workingFolder, entryLog));
					if (!success)
					{
						_loggingService.Info($"Failed while processing a checklist entry ({entryCounter}) {sourceTask.EventName} of the upload {unitEntry.UploadRecord.RecordUuid}");
						return false;
					}

					unitEntry.IsProcessed = true;
					entryCounter++;
				}
			}

			var taskEntryCounter = 1;
			// This handles new task entries whose parent task already existed. Here the file is
			// imported and analysed, and the loop stops at the first failed log.
			foreach (var unitEntry in fileWithNewEntities.Where(f => f.IsTaskEntry && f.IsNew && !f.IsProcessed))
			{
				// Task entry files are parsed with the inspection entry reader. Only the first
				// row's EventID is used, for the message, and an empty file makes First throw.
				var primeEntry = PendingChangesHelper.ExtractInspectionEntryDetails(StringExtensions.CombineExt(workingFolder, unitEntry.FileName)).First();
				var message = StringExtensions.FormatExt(Properties.Resources.SubmitChangesOngoingFormat, new object[] { $"{Properties.Resources.Checklist} {primeEntry.EventID}, {Properties.Resources.Entry} {taskEntryCounter}" });
				_loggingService.Info(message);

				var taskEntryLog = Path.GetFileNameWithoutExtension(unitEntry.FileName) + ".log";

				_loggingService.Info("Start IrisTask processing...");
				RunImportTaskOutOfProcess(user, workingFolder, commitInIris, taskIdentifier, encryptedPassword, taskEntryLog, unitEntry);
				_loggingService.Info("End IrisTask processing...");
				AnalyzeTaskOutOfProcess(workingFolder, taskIdentifier, unitEntry, taskEntryLog, partialSubmission);

				var success = PendingChangesHelper.ExtractLogResult(Path.Combine(workingFolder, taskEntryLog));
				if (!success)
				{
					_loggingService.Info($"Failed while processing a checklist entry ({taskEntryCounter}) of the checklist {primeEntry.EventID} of the upload {unitEntry.UploadRecord.RecordUuid}");
					return false;
				}

				taskEntryCounter++;

				unitEntry.IsProcessed = true;
			}

			return true;
		}

		/// <summary>
		/// Builds the import arguments for the program at GetIrisTaskPath and lets the service call
		/// back into RunProcess, which blocks until the import exits. File and LogPath are bare
		/// names; RunProcess starts the program in WorkingFolder, so they resolve there, and
		/// AutoCommit passes commitInIris through.
		/// </summary>
		private void RunImportTaskOutOfProcess(string user, string workingFolder, bool commitInIris, Guid taskIdentifier, string encryptedPassword, string logPath, CsvFileToSubmit unit)
		{
	        _externalTaskService.ImportTask(new TaskArgs
			{
				AppPath = FileHelpers.GetIrisTaskPath(),
				User = user,
				Password = encryptedPassword,
				LogPath = logPath,
				CollectionId = unit.Collection.ToString(),
				Identifier = taskIdentifier.ToString(),
				File = unit.FileName,
				WorkingFolder = workingFolder,
				AutoCommit = commitInIris
	        }, pa =>
	        {
				// The file name only labels the log line written by RunProcess.
				RunProcess(pa, taskIdentifier, unit.FileName);
	        });
        }

		/// <summary>
		/// Imports each valid changed unit in list order, which follows the export order in
		/// ExportToCsv, and stops at the first failing log.
		/// </summary>
		private bool ProcessChangedEntities(string user, string workingFolder, bool commitInIris, Guid taskIdentifier, IEnumerable<CsvFileToSubmit> fileWithChangedEntities, int count, int total, string encryptedPassword, Action<string> updateWaitMessage, bool partialSubmission)
		{
			// New units are filtered out again even though the caller already split them off.
			foreach (var unit in fileWithChangedEntities.Where(f => f.IsValid && !f.IsNew))
			{
				// count is a local copy; the caller's value does not advance.
				updateWaitMessage.Invoke(string.Format(Properties.Resources.SubmitChangesOngoing2Format, count, total));
				count++;
				
				_loggingService.Info("Sending change " + unit.FileName);
				// Despite the name, this is the log of whichever kind of unit is being sent.
				var imgLog = Path.GetFileNameWithoutExtension(unit.FileName) + ".log";

		        // Same arguments as RunImportTaskOutOfProcess, built inline.
		        _externalTaskService.ImportTask(new TaskArgs
				{
					AppPath = FileHelpers.GetIrisTaskPath(),
					User = user,
					Password = encryptedPassword,
					LogPath = imgLog,
					CollectionId = unit.Collection.ToString(),
					Identifier = taskIdentifier.ToString(),
					File = unit.FileName,
					WorkingFolder = workingFolder,
					AutoCommit = commitInIris
		        }, pa =>
		        {
					RunProcess(pa, taskIdentifier, unit.FileName);
		        });
				// Analysis runs against the same log after the import, before the result is read.
				AnalyzeTaskOutOfProcess(workingFolder, taskIdentifier, unit, imgLog, partialSubmission);

				var success = PendingChangesHelper.ExtractLogResult(Path.Combine(workingFolder, imgLog));
				if (!success)
				{
					// The flags in the log line identify which kind of file failed.
					_loggingService.Info(
						$"Failed while processing changed entities of the upload {unit.UploadRecord.RecordUuid}, Acc:{unit.IsAccession}, Item: {unit.IsItem}, Image: {unit.IsImage}, Assessment: {unit.IsInspection}, Asm Entry: {unit.IsInspectionEntry}, Checklist: {unit.IsTask}, Check. Entry: {unit.IsTaskEntry}");
					return false;
				}

				_loggingService.Info("Finished " + unit.FileName);
			}

			return true;
		}

		/// <summary>
		/// Runs one external program to completion on the calling thread. Output is read
		/// asynchronously and discarded, and the exit code is never looked at, so callers judge
		/// success from log files.
		/// </summary>
		private void RunProcess(ProcessArgs pa, Guid taskIdentifier, string fileName)
		{
            // Detection is by path text, ignoring case, so any AppPath containing iristask.exe
            // counts.
            var isIrisTask = pa.AppPath.ToLower().Contains("iristask.exe");

            // The script path is computed on every call but only written for IrisTask while the
            // version flag is off.
            var scriptPath = FileHelpers.Combine(pa.WorkingFolder, $"script{_scriptCounter:D10}.bat");

            // The program path is quoted so that paths with spaces survive inside the batch file;
            // Args are appended as the service built them.
            var arguments = "\"" + pa.AppPath + "\" " + pa.Args;

            // New approach, based on the version number.
            if (_isVersion441OrLater)
            {
                // With the version flag set, IrisTask is started directly like every other helper.
                isIrisTask = false;
            }
            else if (isIrisTask)
			{
				// The batch file holds just the quoted program and its arguments. The counter only
				// moves on after a write, so each script gets a fresh name.
				File.WriteAllText(scriptPath, arguments);
				_scriptCounter++;
			}

			// No shell and no window, so the helpers run invisibly.
			var p = new Process
			{
				StartInfo =
				{
					UseShellExecute = false,
					WindowStyle = ProcessWindowStyle.Hidden,
					RedirectStandardOutput = true,
					CreateNoWindow = true
				}
			};

            // For a scripted run the batch file is the program and takes no arguments, since they
            // are inside the file.
            p.StartInfo.FileName = isIrisTask ? scriptPath : pa.AppPath;
            p.StartInfo.Arguments = isIrisTask ? string.Empty : pa.Args;
            // The working directory is the submission folder, so relative file and log names in
            // the arguments point into it.
            p.StartInfo.WorkingDirectory = pa.WorkingFolder;
			_loggingService.Info("Running the task for " + taskIdentifier + ", " + fileName);
			p.Start();
			// Output is redirected and read asynchronously with no handler attached; this drains
			// the pipe so a child cannot block on a full output buffer.
			p.BeginOutputReadLine();
			// Waits with no timeout, so a helper that never exits stops the whole submission.
			p.WaitForExit();
		}

		/// <summary>
		/// Runs the helper at GetAppManPath to prepare a new item's file before import. It passes
		/// the item number, the old object id, the converted upload file as SqliteDbPath and the
		/// name of the file holding the new object id.
		/// </summary>
		private void FixNewItemsOutOfProcess(string workingFolder, Guid taskIdentifier, CsvFileToSubmit unit, string oldObjectId, string objectIdFileName)
		{
	        _externalTaskService.FixNewItems(new FixNewItemsArgs
			{
				AppPath = FileHelpers.GetAppManPath(),
				Identifier = taskIdentifier.ToString(),
				FileName = unit.FileName,
				ItemNo = unit.GetItemNo(),
				WorkingFolder = workingFolder,
				OldObjectId = oldObjectId,
				SqliteDbPath = unit.ConvertedFilePath,
				CollectionId = unit.Collection.ToString(),
				ObjectIdFileName = objectIdFileName
	        }, pa =>
	        {
				RunProcess(pa, taskIdentifier, unit.FileName);
	        });
        }

		/// <summary>
		/// The same preparation for a new inspection entry, given the old event id and the .eventid
		/// file named after its inspection.
		/// </summary>
		private void FixNewInspectionEntriesOutOfProcess(string workingFolder, Guid taskIdentifier, CsvFileToSubmit unit, string oldEventId, string eventIdFileName)
		{
	        _externalTaskService.FixNewInspectionItems(new FixNewInspectionItemArgs
			{
				AppPath = FileHelpers.GetAppManPath(),
				Identifier = taskIdentifier.ToString(),
				FileName = unit.FileName,
				WorkingFolder = workingFolder,
				OldEventId = oldEventId,
				SqliteDbPath = unit.ConvertedFilePath,
				CollectionId = unit.Collection.ToString(),
				EventIdFileName = eventIdFileName
	        }, pa => {
				RunProcess(pa, taskIdentifier, unit.FileName);
	        });
        }
		
		/// <summary>
		/// Task entry counterpart of the inspection entry fix; the collection comes from the
		/// argument rather than from the unit.
		/// </summary>
		private void FixNewTaskEntriesOutOfProcess(string workingFolder, Guid taskIdentifier, CsvFileToSubmit unit, string oldEventId, string eventIdFileName, string collectionId)
		{
	        _externalTaskService.FixNewTaskItems(new FixNewTaskItemArgs
			{
				AppPath = FileHelpers.GetAppManPath(),
				Identifier = taskIdentifier.ToString(),
				FileName = unit.FileName,
				WorkingFolder = workingFolder,
				OldEventId = oldEventId,
				CollectionId = collectionId,
				SqliteDbPath = unit.ConvertedFilePath,
				EventIdFileName = eventIdFileName
	        }, pa =>
	        {
				RunProcess(pa, taskIdentifier, unit.FileName);
	        });
        }

		/// <summary>
		/// Takes plain strings instead of a unit, because it mixes data of the image (its file
		/// name) with data of the parent item (collection, item number, converted file).
		/// </summary>
		private void FixImagesOfNewItemsOutOfProcess(string workingFolder, Guid taskIdentifier, string imageFileName, string collectionId, string itemNo, string convertedFilePath, string oldObjectId, string itemIdFileName, string objectIdFileName)
		{
	        _externalTaskService.FixNewImages(new FixNewImagesArgs
			{
				AppPath = FileHelpers.GetAppManPath(),
				Identifier = taskIdentifier.ToString(),
				FileName = imageFileName,
				CollectionId = collectionId,
				ItemNo = itemNo,
				ItemIdFileName = itemIdFileName,
				WorkingFolder = workingFolder,
				OldObjectId = oldObjectId,
				SqliteDbPath = convertedFilePath,
				ObjectIdFileName = objectIdFileName
	        }, pa =>
	        {
				RunProcess(pa, taskIdentifier, imageFileName);
	        });
        }

		private void FixEventsEntriesOfNewItemsOutOfProcess(string workingFolder, Guid taskIdentifier, string imageFileName, string itemNo, string convertedFilePath, string oldObjectId, string itemIdFileName, string objectIdFileName)
		{
	        _externalTaskService.FixNewEventEntries(new FixNewEventsEntriesArgs
			{
				AppPath = FileHelpers.GetAppManPath(),
				Identifier = taskIdentifier.ToString(),
				FileName = imageFileName,
				ItemNo = itemNo,
				ItemIdFileName = itemIdFileName,
				WorkingFolder = workingFolder,
				OldObjectId = oldObjectId,
				SqliteDbPath = convertedFilePath,
				ObjectIdFileName = objectIdFileName
	        }, pa =>
	        {
				RunProcess(pa, taskIdentifier, imageFileName);
	        });
        }

		/// <summary>
		/// Asks the helper for the object id a new accession received, identified by its uuid and
		/// file name.
		/// </summary>
		private void GetNewObjectIdOutOfProcess(string workingFolder, Guid taskIdentifier, string accUuid, CsvFileToSubmit unit)
		{
	        _externalTaskService.GetNewObjectId(new GetNewObjectIdArgs
			{
				AppPath = FileHelpers.GetAppManPath(),
				Identifier = taskIdentifier.ToString(),
				WorkingFolder = workingFolder,
				AccUuId = accUuid,
				FileName = unit.FileName
	        }, pa =>
	        {
				RunProcess(pa, taskIdentifier, unit.FileName);
	        });
        }

		/// <summary>
		/// The same lookup for the new event id of an inspection or task file, within the unit's
		/// collection.
		/// </summary>
		private void GetNewEventIdOutOfProcess(string workingFolder, Guid taskIdentifier, CsvFileToSubmit unit)
		{
	        _externalTaskService.GetNewEventId(new GetNewIdArgs
			{
				AppPath = FileHelpers.GetAppManPath(),
				Identifier = taskIdentifier.ToString(),
				FileName = unit.FileName,
				WorkingFolder = workingFolder,
				Collection = unit.Collection.ToString()
	        }, pa =>
	        {
				RunProcess(pa, taskIdentifier, unit.FileName);
	        });
        }

		/// <summary>
		/// The same lookup for a new item's id; the item's images are later given the item's file
		/// name plus .itemid.
		/// </summary>
		private void GetNewItemIdOutOfProcess(string workingFolder, Guid taskIdentifier, CsvFileToSubmit unit)
		{
	        _externalTaskService.GetNewItemId(new GetNewIdArgs
			{
				AppPath = FileHelpers.GetAppManPath(),
				Identifier = taskIdentifier.ToString(),
				FileName = unit.FileName,
				WorkingFolder = workingFolder,
				Collection = unit.Collection.ToString()
	        }, pa =>
	        {
				RunProcess(pa, taskIdentifier, unit.FileName);
	        });
        }

		/// <summary>
		/// The analysis step run after each import against the same log name, with
		/// partialSubmission passed through. It dereferences unit.UploadRecord, which error units
		/// lack.
		/// </summary>
		private void AnalyzeTaskOutOfProcess(string workingFolder, Guid taskIdentifier, CsvFileToSubmit unit, string logName, bool partialSubmission)
		{
	        _externalTaskService.Analyze(new AnalyzeArgs
			{
				AppPath = FileHelpers.GetAppManPath(),
				Identifier = taskIdentifier.ToString(),
				CollectionId = unit.Collection.ToString(),
				LogPath = logName,
				WorkingFolder = workingFolder,
				RecordUuId = unit.UploadRecord.RecordUuid,
				PartialSubmission = partialSubmission
	        }, pa =>
	        {
				RunProcess(pa, taskIdentifier, unit.FileName);
	        });
        }
    }
}
