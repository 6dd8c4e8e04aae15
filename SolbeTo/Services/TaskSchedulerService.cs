/*
 * Builds a list of command lines that import CSV files through an external program, analyse the
 * results and fix up identifiers, then runs that list once through the Windows Task Scheduler.
 * Start opens a TaskService and a fresh task definition and clears the list. The Add... methods
 * hand argument objects to IExternalTaskService together with AddAction, which appends command
 * lines to the shared list. Commit writes the list to script.bat, registers a task that runs it in
 * a hidden window, and disposes the scheduler objects. For new entities, a parent's import and
 * new-id lookup are queued before the commands that rewrite and import its dependants, and
 * IsProcessed flags on the shared CsvFileToSubmit objects let later steps skip files already
 * scheduled. Static helpers encrypt a password by running the external program with an encrypt
 * command, either directly or through a short-lived scheduled task, and read the result from a log
 * file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CsvHelper;
using CsvHelper.Configuration;
using SolbeTo.Internal;
using SolbeTo.Properties;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;
using Microsoft.Win32.TaskScheduler;
using Action = Microsoft.Win32.TaskScheduler.Action;
using Trigger = Microsoft.Win32.TaskScheduler.Trigger;

namespace SolbeTo.Services
{
    /// <summary>
    /// Calls must go Start, then any number of Add... methods, then Commit. Commit disposes the
    /// scheduler objects, so another batch needs a new Start.
    /// </summary>
    public class TaskSchedulerService : ITaskSchedulerService
    {
        private readonly ILoggingService _loggingService;
        private readonly IGlobalsService _globalsService;
        private readonly IExternalTaskService _externalTaskService;
        /// <summary>
        /// Created by Start and used and disposed by Commit. Both are null until the first Start,
        /// so Commit without Start fails with a NullReferenceException at _td.Actions, after the
        /// two script files have already been written.
        /// </summary>
        private TaskService _task;
        private TaskDefinition _td;
        /// <summary>
        /// CreateNewTask deletes and Commit registers under this same name, so each new batch
        /// replaces the previous one and at most one such task is registered at a time.
        /// </summary>
        public const string TaskName = @"AppManagerTask";
        public const string EncryptionTaskName = @"EncryptionTask";
        /// <summary>
        /// One entry per queued command, filled through AddAction. Commit writes them to script.bat
        /// in the order they were added, so the order of the Add... calls is the order of the lines
        /// in the script.
        /// </summary>
        private readonly List<string> _commands = new List<string>();

        public TaskSchedulerService(ILoggingService loggingService, IGlobalsService globalsService, IExternalTaskService externalTaskService)
        {
            _loggingService = loggingService;
            _globalsService = globalsService;
            _externalTaskService = externalTaskService;
        }

        /// <summary>
        /// Besides creating the definition, this deletes any task still registered under TaskName
        /// and drops commands left over from an earlier batch that was never committed.
        /// </summary>
        public void Start()
        {
            _task = new TaskService();
            _td = CreateNewTask(_task);
            _commands.Clear();
        }

        public void Commit(string workingFolder)
        {
            // The helper script runs its first argument wrapped in quotes, with window style 0
            // (hidden), and passes False so it does not wait for the batch to finish. An existing
            // file of the same name is overwritten.
            var filePath = FileHelpers.Combine(workingFolder, "invisible.vbs");
            var fileContents = "CreateObject(\"Wscript.Shell\").Run \"\"\"\" & WScript.Arguments(0) & \"\"\"\", 0, False";
            File.WriteAllText(filePath, fileContents);

            // An empty command list still produces an empty script.bat, and the task is still
            // registered and run.
            var scriptContents = string.Join(Environment.NewLine, _commands);
            File.WriteAllText(FileHelpers.Combine(workingFolder, "script.bat"), scriptContents);

            // The two file names are relative. They resolve because workingFolder is passed as the
            // action's working directory, the same folder both files were just written to.
            var cmd = @"%SystemRoot%\system32\wscript.exe ""invisible.vbs"" ""script.bat"" //nologo";
            _td.Actions.Add(new ExecAction(cmd, string.Empty, workingFolder));

            // Registration triggers the task for immediate, single execution.
            _task.RootFolder.RegisterTaskDefinition(TaskName, _td);
            // After this, _td and _task are disposed but not cleared, so any further Add... or
            // Commit needs a fresh Start first.
            _td?.Dispose();
            _task?.Dispose();
        }

        /// <summary>
        /// Callback passed to every IExternalTaskService call. Only AppPath is wrapped in quotes;
        /// Args is appended unchanged, so whoever builds Args must quote its own values. Example:
        /// AppPath C:\Program Files\x.exe and Args -f a.csv give "C:\Program Files\x.exe" -f a.csv.
        /// </summary>
        private void AddAction(ProcessArgs pa)
        {
            _commands.Add("\"" + pa.AppPath + "\" " + pa.Args);
        }

        /// <summary>
        /// Quotes one value for a Windows command line so that it is read back as a single argument
        /// under the usual backslash-and-quote rules. A null value becomes "".
        /// </summary>
        internal static string QuoteArgument(string value)
        {
            // Each run of backslashes directly before a quote is doubled, and the quote itself is
            // escaped. Example: a\"b becomes a\\\"b, which parses back to a\"b.
            var escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
            // Backslashes at the very end are doubled because the closing quote added next would
            // otherwise be escaped by them. Example: C:\dir\ becomes C:\dir\\, and the result is
            // "C:\dir\\".
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Queues one import and one analyse command for each CSV file describing changes to
        /// entities that already exist. No new-id lookups or fix-up steps are needed, because these
        /// entities already have their ids.
        /// </summary>
        public void AddScheduleRegistrationForChangedEntities(
            string user,
            string password,
            IEnumerable<CsvFileToSubmit> processingUnit,
            string workingFolder,
            bool commitInIris,
            Guid taskIdentifier,
            bool partialSubmission
            )
        {
            _loggingService.Info(@"Create ScheduleRegistrationTask for user " + user);
            // Only when the setting is on is the password replaced by the scheduler-based
            // encryption result; otherwise the password given by the caller goes into the command
            // arguments as it is. On failure, EncryptPassword returns an empty string, and that
            // empty string is what gets passed on.
            if (Settings.Default.TaskSchedulerAvailable)
            {
                password = EncryptPassword(user, password, workingFolder, IrisDatabaseVersions.RemoveTrailingDotInEncryptPassword(_globalsService.IrisDbVersion), _loggingService);
            }
            var irisTaskPath = FileHelpers.GetIrisTaskPath();
            var appManPath = FileHelpers.GetAppManPath();
            // This query is deferred and only reads flags. Files are not marked IsProcessed here,
            // so calling the method again for the same units queues them again.
            var csvFiles = processingUnit.Where(pu => pu.IsValid && !pu.IsNew && !pu.IsProcessed);
            foreach (var file in csvFiles)
            {
                _loggingService.Info(@"Scheduling Update of " + file.FileName);
                // The import and the analyse step for a file get the same log name. Example:
                // objects_12.csv gives objects_12.log.
                var log = Path.GetFileNameWithoutExtension(file.FileName) + ".log";

                _externalTaskService.ImportTask(
                    new TaskArgs
                    {
                        AppPath = irisTaskPath,
                        User = user,
                        Password = password,
                        LogPath = log,
                        CollectionId = file.Collection.ToString(),
                        Identifier = taskIdentifier.ToString(),
                        File = file.FileName,
                        WorkingFolder = workingFolder,
                        AutoCommit = commitInIris
                    }, AddAction);

                _externalTaskService.Analyze(new AnalyzeArgs
                {
                    AppPath = appManPath,
                    Identifier = taskIdentifier.ToString(),
                    CollectionId = file.Collection.ToString(),
                    LogPath = log,
                    WorkingFolder = workingFolder,
                    RecordUuId = file.UploadRecord.RecordUuid,
                    PartialSubmission = partialSubmission
                }, AddAction);
            }
            _loggingService.Info(@"Create ScheduleRegistrationTask for user " + user + @", DONE");
        }

        /// <summary>
        /// Queues a single cleanup command for the whole batch, identified by taskIdentifier.
        /// </summary>
        public void AddCleanupRegistration(string workingFolder, Guid taskIdentifier, List<CsvFileToSubmit> processingUnits)
        {
            var appManPath = FileHelpers.GetAppManPath();

            _externalTaskService.Cleanup(new CleanupArgs
            {
                AppPath = appManPath,
                Identifier = taskIdentifier.ToString(),
                RecordUuIds = "\"" + string.Join("|", processingUnits.Where(a => a.UploadRecord != null).Select(a => a.UploadRecord.RecordUuid)) + "\"",
                WorkingFolder = workingFolder,
            }, AddAction);
            _loggingService.Info(@"Create AddCleanupRegistration, DONE");
        }

        /// <summary>
        /// Prepares the definition that Commit later fills and registers.
        /// </summary>
        private static TaskDefinition CreateNewTask(TaskService task)
        {
            // Passing false means no exception is raised when no task with this name exists yet.
            task.RootFolder.DeleteTask(TaskName, false);
            var td = task.NewTask();
            var ri = td.RegistrationInfo;
            ri.Author = @"App Manager, Sample Vendor";
            ri.Description = @"Created by App Manager to export data.";
            td.Settings.StartWhenAvailable = true; // If the scheduler missed a scheduled task's scheduled time, start as soon as possible.
            var ti = td.Triggers;
            // A registration trigger fires when the definition is registered, so the task runs
            // once, straight after Commit registers it. The run is limited to 50 minutes.
            var rt = new RegistrationTrigger
            {
                Id = @"AppManImportDataId",
                Enabled = true,
                ExecutionTimeLimit = TimeSpan.FromMinutes(50)
            };
            ti.Add(rt);
            return td;
        }

        /// <summary>
        /// Same shape as CreateNewTask, but under its own name and with a 2 minute limit.
        /// EncryptPassword reads this limit back as its polling deadline.
        /// </summary>
        private static TaskDefinition CreateNewEncryptionTask(TaskService task)
        {
            task.RootFolder.DeleteTask(EncryptionTaskName, false);
            var td = task.NewTask();
            var ri = td.RegistrationInfo;
            ri.Author = @"App Manager, Sample Vendor";
            ri.Description = @"Created by App Manager.";
            td.Settings.StartWhenAvailable = true; // If the scheduler missed a scheduled task's scheduled time, start as soon as possible.
            var ti = td.Triggers;
            var rt = new RegistrationTrigger
            {
                Id = @"AppManEncryptId",
                Enabled = true,
                ExecutionTimeLimit = TimeSpan.FromMinutes(2)
            };
            ti.Add(rt);
            return td;
        }

        /// <summary>
        /// Queues every new-entity file in three passes: accessions with their items, images and
        /// entries, then inspections, then tasks.
        /// </summary>
        public void AddScheduleRegistrationForNewEntities(string user, string password, IList<CsvFileToSubmit> processingUnits, string workingFolder, bool commitInIris, Guid taskIdentifier, bool partialSubmission)
        {
            _loggingService.Info(@"Create ScheduleRegistrationForNewEntities for user " + user);
            if (Settings.Default.TaskSchedulerAvailable)
            {
                password = EncryptPassword(user, password, workingFolder, IrisDatabaseVersions.RemoveTrailingDotInEncryptPassword(_globalsService.IrisDbVersion), _loggingService);
            }
            var irisTaskPath = FileHelpers.GetIrisTaskPath();
            var appManPath = FileHelpers.GetAppManPath();

            // The order matters. The accession pass can mark inspection and task entry files as
            // processed, and the later passes skip anything already marked. The three passes share
            // the same list objects, so the flags carry over between them.
            ProcessNewAccessionsAndDependents(user, password, processingUnits, workingFolder, commitInIris, taskIdentifier, irisTaskPath, appManPath, partialSubmission);
            ProcessNewInspectionsAndDependents(user, workingFolder, commitInIris, taskIdentifier, processingUnits, password, irisTaskPath, appManPath, partialSubmission);
            ProcessNewTasksAndDependents(user, workingFolder, commitInIris, taskIdentifier, processingUnits, password, irisTaskPath, appManPath, partialSubmission);

            _loggingService.Info(@"Create ScheduleRegistrationForNewEntities for user " + user + @", DONE");
        }

        /// <summary>
        /// For each new task file, queues the task's import, its analysis and the lookup of its new
        /// event id. Then, for each entry of that task, it queues a fix-up, an import and an
        /// analysis. Entries whose task is not new in this batch are imported last, without a
        /// fix-up.
        /// </summary>
        private void ProcessNewTasksAndDependents(string user, string workingFolder, bool commitInIris, Guid taskIdentifier, IList<CsvFileToSubmit> fileWithNewEntities, string encryptedPassword, string irisTaskPath, string appManPath, bool partialSubmission)
        {
            // Only files flagged IsTask and IsNew that are not yet processed are taken; IsValid is
            // not checked in this filter.
            var taskCsvFilesToSubmit = fileWithNewEntities.Where(f => f.IsTask && f.IsNew && !f.IsProcessed);
            foreach (var unitItem in taskCsvFilesToSubmit)
            {
                // Extract EventId from file path.
                var sourceTask = PendingChangesHelper.ExtractSingleEventDetails(workingFolder.CombineExt(unitItem.FileName));
                _loggingService.Info(@"Sending new inspection " + unitItem.FileName);
                var logPath = Path.GetFileNameWithoutExtension(unitItem.FileName) + ".log";
                var collectionIdStr = unitItem.Collection.ToString();

                // Import Task
                _externalTaskService.ImportTask(
                    new TaskArgs
                    {
                        AppPath = irisTaskPath,
                        User = user,
                        Password = encryptedPassword,
                        LogPath = logPath,
                        CollectionId = collectionIdStr,
                        Identifier = taskIdentifier.ToString(),
                        File = unitItem.FileName,
                        WorkingFolder = workingFolder,
                        AutoCommit = commitInIris
                    }, AddAction);

                // After Importing task, Schedule Analysis of Task Import
                _externalTaskService.Analyze(new AnalyzeArgs
                {
                    AppPath = appManPath,
                    Identifier = taskIdentifier.ToString(),
                    CollectionId = collectionIdStr,
                    LogPath = logPath,
                    WorkingFolder = workingFolder,
                    RecordUuId = unitItem.UploadRecord.RecordUuid,
                    PartialSubmission = partialSubmission
                }, AddAction);

                // After Analyzing Task, Schedule Getting Id of task created by submitting of the task file to iris
                _externalTaskService.GetNewEventId(new GetNewIdArgs
                {
                    AppPath = FileHelpers.GetAppManPath(),
                    Identifier = taskIdentifier.ToString(),
                    FileName = unitItem.FileName,
                    WorkingFolder = workingFolder,
                    Collection = collectionIdStr
                }, AddAction);

                // Marked before the entry loop so later passes skip this task file.
                unitItem.IsProcessed = true;

                // The trailing dot in the pattern stops a prefix from matching. For EventID 42,
                // a_eventid42.csv matches but a_eventid420.csv does not. ToList takes a snapshot
                // before the loop sets flags.
                var taskEntries = fileWithNewEntities.Where(f => f.IsTaskEntry && f.IsNew && !f.IsProcessed && f.FileName.Contains($"_eventid{sourceTask.EventID}.")).ToList();
                foreach (var entryItem in taskEntries)
                {
                    var entryLog = Path.GetFileNameWithoutExtension(entryItem.FileName) + ".log";
                    // After Getting Id of Parent Task, Schedule Fix New Task Items (Task Entries) 
                    _externalTaskService.FixNewTaskItems(new FixNewTaskItemArgs
                    {
                        AppPath = FileHelpers.GetAppManPath(),
                        Identifier = taskIdentifier.ToString(),
                        FileName = entryItem.FileName,
                        WorkingFolder = workingFolder,
                        OldEventId = sourceTask.EventID.ToString(),
                        SqliteDbPath = entryItem.ConvertedFilePath,
                        CollectionId = entryItem.Collection.ToString(),
                        EventIdFileName = unitItem.FileName + ".eventid"
                    }, AddAction);

                    // Dependent entries are imported under the parent task's collection id, not
                    // their own.
                    _externalTaskService.ImportTask(
                        new TaskArgs
                        {
                            AppPath = irisTaskPath,
                            User = user,
                            Password = encryptedPassword,
                            LogPath = entryLog,
                            CollectionId = collectionIdStr,
                            Identifier = taskIdentifier.ToString(),
                            File = entryItem.FileName,
                            WorkingFolder = workingFolder,
                            AutoCommit = commitInIris
                        }, AddAction);

                    _externalTaskService.Analyze(new AnalyzeArgs
                    {
                        AppPath = appManPath,
                        Identifier = taskIdentifier.ToString(),
                        CollectionId = collectionIdStr,
                        LogPath = entryLog,
                        WorkingFolder = workingFolder,
                        RecordUuId = entryItem.UploadRecord.RecordUuid,
                        PartialSubmission = partialSubmission
                    }, AddAction);

                    entryItem.IsProcessed = true;
                }
            }
            // Task entries not claimed by a new task in this batch (nor earlier by the accession
            // pass) are imported and analysed with their own collection id, with no event-id
            // fix-up.
            var remainingEntries = fileWithNewEntities.Where(f => f.IsTaskEntry && f.IsNew && !f.IsProcessed).ToList();
            foreach (var entryItem in remainingEntries)
            {
                var entryLog = Path.GetFileNameWithoutExtension(entryItem.FileName) + ".log";

                _externalTaskService.ImportTask(
                    new TaskArgs
                    {
                        AppPath = irisTaskPath,
                        User = user,
                        Password = encryptedPassword,
                        LogPath = entryLog,
                        CollectionId = entryItem.Collection.ToString(),
                        Identifier = taskIdentifier.ToString(),
                        File = entryItem.FileName,
                        WorkingFolder = workingFolder,
                        AutoCommit = commitInIris
                    }, AddAction);

                _externalTaskService.Analyze(new AnalyzeArgs
                {
                    AppPath = appManPath,
                    Identifier = taskIdentifier.ToString(),
                    CollectionId = entryItem.Collection.ToString(),
                    LogPath = entryLog,
                    WorkingFolder = workingFolder,
                    RecordUuId = entryItem.UploadRecord.RecordUuid,
                    PartialSubmission = partialSubmission
                }, AddAction);

                entryItem.IsProcessed = true;
            }
        }

        /// <summary>
        /// Mirrors ProcessNewTasksAndDependents for inspections and their entries. It uses
        /// GetNewEventId and FixNewInspectionItems with the same .eventid naming.
        /// </summary>
        private void ProcessNewInspectionsAndDependents(string user, string workingFolder, bool commitInIris, Guid taskIdentifier, IList<CsvFileToSubmit> fileWithNewEntities, string encryptedPassword, string irisTaskPath, string appManPath, bool partialSubmission)
        {
            var inspectionCsvFilesToSubmit = fileWithNewEntities.Where(f => f.IsInspection && f.IsNew && !f.IsProcessed);
            foreach (var unitItem in inspectionCsvFilesToSubmit)
            {
                // Extract EventId from file path.
                var sourceInspection = PendingChangesHelper.ExtractSingleEventDetails(workingFolder.CombineExt(unitItem.FileName));
                _loggingService.Info(@"Sending new inspection " + unitItem.FileName);
                var logPath = Path.GetFileNameWithoutExtension(unitItem.FileName) + ".log";
                var collectionIdStr = unitItem.Collection.ToString();

                // Import Inspection
                _externalTaskService.ImportTask(
                    new TaskArgs
                    {
                        AppPath = irisTaskPath,
                        User = user,
                        Password = encryptedPassword,
                        LogPath = logPath,
                        CollectionId = collectionIdStr,
                        Identifier = taskIdentifier.ToString(),
                        File = unitItem.FileName,
                        WorkingFolder = workingFolder,
                        AutoCommit = commitInIris
                    }, AddAction);

                // After Importing Inspection, Schedule Analysis of Inspection Import
                _externalTaskService.Analyze(new AnalyzeArgs
                {
                    AppPath = appManPath,
                    Identifier = taskIdentifier.ToString(),
                    CollectionId = collectionIdStr,
                    LogPath = logPath,
                    WorkingFolder = workingFolder,
                    RecordUuId = unitItem.UploadRecord.RecordUuid,
                    PartialSubmission = partialSubmission
                }, AddAction);

                // After Analyzing Inspection, Schedule Getting Id of inspection created by submitting of the inspection file to iris
                _externalTaskService.GetNewEventId(new GetNewIdArgs
                {
                    AppPath = FileHelpers.GetAppManPath(),
                    Identifier = taskIdentifier.ToString(),
                    FileName = unitItem.FileName,
                    WorkingFolder = workingFolder,
                    Collection = collectionIdStr
                }, AddAction);

                unitItem.IsProcessed = true;

                // Same dot-terminated match as for tasks. For EventID 7, x_eventid7.csv matches
                // but x_eventid71.csv does not.
                var inspectionEntries = fileWithNewEntities.Where(f => f.IsInspectionEntry && f.IsNew && !f.IsProcessed && f.FileName.Contains($"_eventid{sourceInspection.EventID}.")).ToList();
                foreach (var entryItem in inspectionEntries)
                {
                    var entryLog = Path.GetFileNameWithoutExtension(entryItem.FileName) + ".log";
                    // After Getting Id of Parent Inspection, Schedule Fix New Inspection Items (Inspection Entries) 
                    _externalTaskService.FixNewInspectionItems(new FixNewInspectionItemArgs
                    {
                        AppPath = FileHelpers.GetAppManPath(),
                        Identifier = taskIdentifier.ToString(),
                        FileName = entryItem.FileName,
                        WorkingFolder = workingFolder,
                        OldEventId = sourceInspection.EventID.ToString(),
                        SqliteDbPath = entryItem.ConvertedFilePath,
                        CollectionId = entryItem.Collection.ToString(),
                        EventIdFileName = unitItem.FileName + ".eventid"
                    }, AddAction);

                    _externalTaskService.ImportTask(
                        new TaskArgs
                        {
                            AppPath = irisTaskPath,
                            User = user,
                            Password = encryptedPassword,
                            LogPath = entryLog,
                            CollectionId = collectionIdStr,
                            Identifier = taskIdentifier.ToString(),
                            File = entryItem.FileName,
                            WorkingFolder = workingFolder,
                            AutoCommit = commitInIris
                        }, AddAction);

                    _externalTaskService.Analyze(new AnalyzeArgs
                    {
                        AppPath = appManPath,
                        Identifier = taskIdentifier.ToString(),
                        CollectionId = collectionIdStr,
                        LogPath = entryLog,
                        WorkingFolder = workingFolder,
                        RecordUuId = entryItem.UploadRecord.RecordUuid,
                        PartialSubmission = partialSubmission
                    }, AddAction);

                    entryItem.IsProcessed = true;
                }
            }

            // Inspection entries left unprocessed here have no new parent inspection in this
            // batch. They are imported with their own collection id and no fix-up.
            var remainingEntries = fileWithNewEntities.Where(f => f.IsInspectionEntry && f.IsNew && !f.IsProcessed).ToList();
            foreach (var entryItem in remainingEntries)
            {
                var entryLog = Path.GetFileNameWithoutExtension(entryItem.FileName) + ".log";

                _externalTaskService.ImportTask(
                    new TaskArgs
                    {
                        AppPath = irisTaskPath,
                        User = user,
                        Password = encryptedPassword,
                        LogPath = entryLog,
                        CollectionId = entryItem.Collection.ToString(),
                        Identifier = taskIdentifier.ToString(),
                        File = entryItem.FileName,
                        WorkingFolder = workingFolder,
                        AutoCommit = commitInIris
                    }, AddAction);

                _externalTaskService.Analyze(new AnalyzeArgs
                {
                    AppPath = appManPath,
                    Identifier = taskIdentifier.ToString(),
                    CollectionId = entryItem.Collection.ToString(),
                    LogPath = entryLog,
                    WorkingFolder = workingFolder,
                    RecordUuId = entryItem.UploadRecord.RecordUuid,
                    PartialSubmission = partialSubmission
                }, AddAction);

                entryItem.IsProcessed = true;
            }
        }

        /// <summary>
        /// For each new accession, queues its import and new-object-id lookup. Then for each of its
        /// new items it queues a fix-up and import, followed by the item's images and the
        /// still-unprocessed inspection and task entries. Finally, new items not tied to a new
        /// accession are imported on their own.
        /// </summary>
        private void ProcessNewAccessionsAndDependents(
            string user,
            string password,
            IList<CsvFileToSubmit> processingUnits,
            string workingFolder,
            bool commitInIris,
            Guid taskIdentifier,
            string irisTaskPath,
            string appManPath,
            bool partialSubmission
            )
        {
            // Accession files are neither filtered by IsProcessed nor marked processed, so a
            // second call would queue them again.
            var accessionCsvFilesToSubmit = processingUnits.Where(f => f.IsValid && f.IsAccession && f.IsNew);
            foreach (var accessionUnit in accessionCsvFilesToSubmit)
            {
                // Extract ObjectId from file path.
                var sourceAccession = PendingChangesHelper.ExtractSingleAccessionDetails(workingFolder.CombineExt(accessionUnit.FileName));
                var logPath = Path.GetFileNameWithoutExtension(accessionUnit.FileName) + ".log";
                var collectionIdStr = accessionUnit.Collection.ToString();

                ProcessNewAccession(user, password, workingFolder, commitInIris, taskIdentifier, irisTaskPath, appManPath, partialSubmission, accessionUnit, logPath, collectionIdStr, sourceAccession);

                // 2. after getting accession Id, Schedule Fix New Item files
                var newItems = processingUnits.Where(f => f.IsValid && f.IsItem && f.IsNew && !f.IsProcessed && f.FileName.Contains($"_objectid{sourceAccession.ObjectId}_"));
                foreach (var unitItem in newItems)
                {
                    ProcessNewItem(user, password, workingFolder, commitInIris, taskIdentifier, irisTaskPath, appManPath, partialSubmission, unitItem, sourceAccession.ObjectId, accessionUnit.FileName);

                    // 3. after importing items files, Schedule Fix New Image files and New Task files
                    var images = processingUnits.Where(f => f.IsValid && !f.IsProcessed && f.IsImage && f.GetObjectId() == unitItem.GetObjectId() && f.GetItemNo() == unitItem.GetItemNo()).ToList();
                    ProcessNewImages(user, password, workingFolder, commitInIris, taskIdentifier, irisTaskPath, appManPath, partialSubmission, images, sourceAccession.ObjectId, unitItem, accessionUnit.FileName);

                    // Runs once per item, but its query is not limited to that item, so the first
                    // item handled claims every remaining valid new inspection or task entry and
                    // links them to that item's ids.
                    ProcessNewTasksAndInspections(user, password, processingUnits, workingFolder, commitInIris, taskIdentifier, irisTaskPath, appManPath, partialSubmission, unitItem, sourceAccession, accessionUnit, collectionIdStr);
                }
            }
            // Items whose accession is not new in this batch get no object-id fix-up. They are
            // imported, analysed and given a new-id lookup. They are not marked processed, and
            // IsValid is not checked here.
            var itemCsvFilesToSubmit = processingUnits.Where(f => f.IsNew && f.IsItem && !f.IsProcessed);
            foreach (var unitItem in itemCsvFilesToSubmit)
            {
                var logPath = Path.GetFileNameWithoutExtension(unitItem.FileName) + ".log";
                _externalTaskService.ImportTask(
                    new TaskArgs
                    {
                        AppPath = irisTaskPath,
                        User = user,
                        Password = password,
                        LogPath = logPath,
                        CollectionId = unitItem.Collection.ToString(),
                        Identifier = taskIdentifier.ToString(),
                        File = unitItem.FileName,
                        WorkingFolder = workingFolder,
                        AutoCommit = commitInIris
                    }, AddAction);

                _externalTaskService.Analyze(new AnalyzeArgs
                {
                    AppPath = appManPath,
                    Identifier = taskIdentifier.ToString(),
                    CollectionId = unitItem.Collection.ToString(),
                    LogPath = logPath,
                    WorkingFolder = workingFolder,
                    RecordUuId = unitItem.UploadRecord.RecordUuid,
                    PartialSubmission = partialSubmission
                }, AddAction);

                _externalTaskService.GetNewItemId(new GetNewIdArgs
                {
                    AppPath = FileHelpers.GetAppManPath(),
                    Identifier = taskIdentifier.ToString(),
                    FileName = unitItem.FileName,
                    WorkingFolder = workingFolder,
                    Collection = unitItem.Collection.ToString()
                }, AddAction);
            }
        }

        /// <summary>
        /// Queues three commands for one accession, in this order: import, analyse, then look up
        /// the new object id. Later fix-up commands depend on that lookup having run first.
        /// </summary>
        private void ProcessNewAccession(
            string user,
            string password,
            string workingFolder,
            bool commitInIris,
            Guid taskIdentifier,
            string irisTaskPath,
            string appManPath,
            bool partialSubmission,
            CsvFileToSubmit accessionUnit,
            string logPath,
            string collectionIdStr,
            PendingChangesHelper.AccessionCsvDetails sourceAccession)
        {
            _loggingService.Info(@"Scheduling NewAccession " + accessionUnit.FileName);
            _externalTaskService.ImportTask(
                new TaskArgs
                {
                    AppPath = irisTaskPath,
                    User = user,
                    Password = password,
                    LogPath = logPath,
                    CollectionId = collectionIdStr,
                    Identifier = taskIdentifier.ToString(),
                    File = accessionUnit.FileName,
                    WorkingFolder = workingFolder,
                    AutoCommit = commitInIris
                }, AddAction);

            _externalTaskService.Analyze(new AnalyzeArgs
            {
                AppPath = appManPath,
                Identifier = taskIdentifier.ToString(),
                CollectionId = collectionIdStr,
                LogPath = logPath,
                WorkingFolder = workingFolder,
                RecordUuId = accessionUnit.UploadRecord.RecordUuid,
                PartialSubmission = partialSubmission
            }, AddAction);

            // The lookup is keyed by the accession's AccUuId and file name; fix-ups later refer to
            // it through the file name with .objectid appended.
            _externalTaskService.GetNewObjectId(new GetNewObjectIdArgs
            {
                AppPath = appManPath,
                Identifier = taskIdentifier.ToString(),
                WorkingFolder = workingFolder,
                AccUuId = sourceAccession.AccUuId,
                FileName = accessionUnit.FileName
            }, AddAction);
        }

        /// <summary>
        /// Queues the fix-up of one item, which is given the old object id, its item number and the
        /// accession's .objectid file name. It then queues the item's import, analysis and
        /// new-item-id lookup, whose .itemid name images and entries refer to later.
        /// </summary>
        private void ProcessNewItem(
            string user,
            string password,
            string workingFolder,
            bool commitInIris,
            Guid taskIdentifier,
            string irisTaskPath,
            string appManPath,
            bool partialSubmission,
            CsvFileToSubmit unitItem,
            int sourceAccessionObjectId,
            string accessionUnitFileName)
        {
            _loggingService.Info($@"Scheduling NewItem {unitItem.FileName}, {sourceAccessionObjectId}");
            _externalTaskService.FixNewItems(new FixNewItemsArgs
            {
                AppPath = FileHelpers.GetAppManPath(),
                Identifier = taskIdentifier.ToString(),
                FileName = unitItem.FileName,
                WorkingFolder = workingFolder,
                ItemNo = unitItem.GetItemNo(),
                OldObjectId = sourceAccessionObjectId.ToString(),
                SqliteDbPath = unitItem.ConvertedFilePath,
                CollectionId = unitItem.Collection.ToString(),
                ObjectIdFileName = accessionUnitFileName + ".objectid"
            }, AddAction);

            var itemLog = Path.GetFileNameWithoutExtension(unitItem.FileName) + ".log";
            _externalTaskService.ImportTask(
                new TaskArgs
                {
                    AppPath = irisTaskPath,
                    User = user,
                    Password = password,
                    LogPath = itemLog,
                    CollectionId = unitItem.Collection.ToString(),
                    Identifier = taskIdentifier.ToString(),
                    File = unitItem.FileName,
                    WorkingFolder = workingFolder,
                    AutoCommit = commitInIris
                }, AddAction);

            _externalTaskService.Analyze(new AnalyzeArgs
            {
                AppPath = appManPath,
                Identifier = taskIdentifier.ToString(),
                CollectionId = unitItem.Collection.ToString(),
                LogPath = itemLog,
                WorkingFolder = workingFolder,
                RecordUuId = unitItem.UploadRecord.RecordUuid,
                PartialSubmission = partialSubmission
            }, AddAction);

            _externalTaskService.GetNewItemId(new GetNewIdArgs
            {
                AppPath = FileHelpers.GetAppManPath(),
                Identifier = taskIdentifier.ToString(),
                FileName = unitItem.FileName,
                WorkingFolder = workingFolder,
                Collection = unitItem.Collection.ToString()
            }, AddAction);

            // Marking the item lets the standalone item pass in ProcessNewAccessionsAndDependents
            // skip it.
            unitItem.IsProcessed = true;
        }

        /// <summary>
        /// Queues a fix-up, an import and an analysis for each unprocessed valid new inspection or
        /// task entry. Each is linked to the given item and its accession.
        /// </summary>
        private void ProcessNewTasksAndInspections(
            string user,
            string password,
            IList<CsvFileToSubmit> processingUnits,
            string workingFolder,
            bool commitInIris,
            Guid taskIdentifier,
            string irisTaskPath,
            string appManPath,
            bool partialSubmission,
            CsvFileToSubmit unitItem,
            PendingChangesHelper.AccessionCsvDetails sourceAccession,
            CsvFileToSubmit accessionUnit,
            string collectionIdStr
            )
        {
            var trackingFiles = processingUnits.Where(f => !f.IsProcessed && f.IsValid  && (f.IsInspectionEntry || f.IsTaskEntry) && f.IsNew);
            foreach (var trackingFile in trackingFiles)
            {
                _loggingService.Info($@"Scheduling New Inspection or Task Entry {trackingFile.FileName}, {trackingFile.IsInspectionEntry}");
                var logPath = Path.GetFileNameWithoutExtension(trackingFile.FileName) + ".log";

                // The fix-up is given the item's .itemid file name and the accession's .objectid
                // file name. It therefore sits after both lookups in the command list.
                _externalTaskService.FixNewEventEntries(
                    new FixNewEventsEntriesArgs
                    {
                        AppPath = appManPath,
                        Identifier = taskIdentifier.ToString(),
                        FileName = trackingFile.FileName,
                        ItemNo = unitItem.GetItemNo(),
                        ItemIdFileName = unitItem.FileName + ".itemid",
                        WorkingFolder = workingFolder,
                        OldObjectId = sourceAccession.ObjectId.ToString(),
                        SqliteDbPath = unitItem.ConvertedFilePath,
                        ObjectIdFileName = accessionUnit.FileName + ".objectid"
                    }, AddAction);

                // The entry is imported under the accession's collection id passed in as
                // collectionIdStr.
                _externalTaskService.ImportTask(
                    new TaskArgs
                    {
                        AppPath = irisTaskPath,
                        User = user,
                        Password = password,
                        LogPath = logPath,
                        CollectionId = collectionIdStr,
                        Identifier = taskIdentifier.ToString(),
                        File = trackingFile.FileName,
                        WorkingFolder = workingFolder,
                        AutoCommit = commitInIris
                    }, AddAction);

                _externalTaskService.Analyze(new AnalyzeArgs
                {
                    AppPath = appManPath,
                    Identifier = taskIdentifier.ToString(),
                    CollectionId = collectionIdStr,
                    LogPath = logPath,
                    WorkingFolder = workingFolder,
                    RecordUuId = trackingFile.UploadRecord.RecordUuid,
                    PartialSubmission = partialSubmission
                }, AddAction);

                trackingFile.IsProcessed = true;
            }
        }

        /// <summary>
        /// Queues a fix-up, an import and an analysis for each image of one item. Each fix-up
        /// refers to the item's .itemid and the accession's .objectid file names, and the images
        /// are imported under the item's collection.
        /// </summary>
        private void ProcessNewImages(
            string user,
            string password,
            string workingFolder,
            bool commitInIris,
            Guid taskIdentifier,
            string irisTaskPath,
            string appManPath,
            bool partialSubmission,
            List<CsvFileToSubmit> imagesCsvFiles,
            int sourceAccessionObjectId,
            CsvFileToSubmit unitItem,
            string accessionUnitFileName)
        {
            // The images are processed in descending file-name order, compared as strings.
            // Example: img_2.csv comes before img_10.csv, because 2 sorts after 1.
            foreach (var image in imagesCsvFiles.OrderByDescending(i => i.FileName))
            {
                _loggingService.Info(@"Scheduling NewImage " + image.FileName + @", " + sourceAccessionObjectId);
                var imageLog = Path.GetFileNameWithoutExtension(image.FileName) + ".log";
                _externalTaskService.FixNewImages(new FixNewImagesArgs
                {
                    AppPath = appManPath,
                    Identifier = taskIdentifier.ToString(),
                    FileName = image.FileName,
                    CollectionId = unitItem.Collection.ToString(),
                    ItemNo = unitItem.GetItemNo(),
                    ItemIdFileName = unitItem.FileName + ".itemid",
                    WorkingFolder = workingFolder,
                    OldObjectId = sourceAccessionObjectId.ToString(),
                    SqliteDbPath = unitItem.ConvertedFilePath,
                    ObjectIdFileName = accessionUnitFileName + ".objectid"
                }, AddAction);

                _externalTaskService.ImportTask(
                    new TaskArgs
                    {
                        AppPath = irisTaskPath,
                        User = user,
                        Password = password,
                        LogPath = imageLog,
                        CollectionId = unitItem.Collection.ToString(),
                        Identifier = taskIdentifier.ToString(),
                        File = image.FileName,
                        WorkingFolder = workingFolder,
                        AutoCommit = commitInIris
                    }, AddAction);

                _externalTaskService.Analyze(new AnalyzeArgs
                {
                    AppPath = appManPath,
                    Identifier = taskIdentifier.ToString(),
                    CollectionId = unitItem.Collection.ToString(),
                    LogPath = imageLog,
                    WorkingFolder = workingFolder,
                    RecordUuId = image.UploadRecord.RecordUuid,
                    PartialSubmission = partialSubmission
                }, AddAction);

                image.IsProcessed = true;
            }
        }

        /// <summary>
        /// Runs the external program's encrypt command directly and waits for it. The result is
        /// left in the log file given by the caller; nothing is returned or read here.
        /// </summary>
        public static void CreateEncryptPasswordLogFile(string userName, string password, string log)
        {
            // The path is chosen in this order: the Corema path if that file exists; else a path
            // derived from the configured IrisBgPath, if that file exists; else GetIrisTaskPath.
            var irisTaskPath = FileHelpers.GetIrisTaskCoremaPath();

            if (!File.Exists(irisTaskPath))
            {
                irisTaskPath = File.Exists(RoamingSettings.Default.IrisBgPath) 
                    ? FileHelpers.GetIrisTaskFromIrisExe(RoamingSettings.Default.IrisBgPath) 
                    : FileHelpers.GetIrisTaskPath();
            }

            var process = new System.Diagnostics.Process
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    FileName = irisTaskPath,
                    Arguments = @"encrypt -u " + QuoteArgument(userName) + @" -p " + QuoteArgument(password) + @" -l """ + log + @""""
                }
            };

            process.Start();
            // The redirected output is read asynchronously with no handler attached, so it is
            // drained and discarded. If it were not read, a full pipe could block the child
            // process.
            process.BeginOutputReadLine();
            // There is no timeout, so this call blocks for as long as the external program runs.
            process.WaitForExit();
        }

        /// <summary>
        /// Encrypts by running the external program in-process rather than through the scheduler.
        /// It parses the log the same way EncryptPassword does and returns an empty string on logon
        /// failure, on a missing or unreadable log, or when neither marker appears.
        /// </summary>
        public static string EncryptPasswordDirect(string userName, string password, string workingFolder, bool isIrisVersion4X, ILoggingService loggingService)
        {
            var logFile = FileHelpers.Combine(workingFolder, "ENCRYPT_REQUEST.log");
            // Deleting the old log first prevents a result left over from an earlier request from
            // being read.
            if(File.Exists(logFile))
            {
                File.Delete(logFile);
            }

            // Falls back to GetIrisTaskPath when the Corema path does not exist. Unlike
            // CreateEncryptPasswordLogFile, this does not consult IrisBgPath.
            var irisTaskPath = FileHelpers.GetIrisTaskCoremaPath();

            if (!File.Exists(irisTaskPath))
            {
                irisTaskPath = FileHelpers.GetIrisTaskPath();
            }

            var process = new System.Diagnostics.Process
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    FileName = irisTaskPath,
                    Arguments = @"encrypt -u " + QuoteArgument(userName) + @" -p " + QuoteArgument(password) + @" -l """ + logFile + @""""
                }
            };

            process.Start();
            process.BeginOutputReadLine();
            process.WaitForExit();

            try
            {
                // A missing log throws FileNotFoundException, which is an IOException, so it ends
                // in the catch block and the method returns an empty string.
                var fileText = File.ReadAllText(logFile);
                if (fileText.Contains("User logon failed"))
                {
                    loggingService.Info("Password encryption, User logon failed");
                    return string.Empty;
                }
                if (fileText.Contains("Task success"))
                {
                    loggingService.Info("Password encryption, success");
                    // Splitting on the characters of NewLine separates at each \r and \n, leaving
                    // empty pieces between them. First throws InvalidOperationException if no line
                    // holds the marker, and only IOException is caught here.
                    var lineWithResult = fileText.Split(Environment.NewLine.ToCharArray()).First(l => l.Contains("Encrypted password:"));
                    // Everything after the marker is kept without trimming. Example: Encrypted
                    // password:abc. yields abc., and a space after the colon would be kept too.
                    var encryptedPassword = lineWithResult.Substring(lineWithResult.IndexOf("Encrypted password:", StringComparison.Ordinal) + "Encrypted password:".Length);
                    if (isIrisVersion4X)
                    {
                        // The last character is dropped, whatever it is. Example: abc. becomes
                        // abc. An empty remainder would make Substring throw.
                        return encryptedPassword.Substring(0, encryptedPassword.Length - 1);
                    }
                    return encryptedPassword;
                }
            }
            catch (IOException)
            {

            }

            return string.Empty;
        }

        /// <summary>
        /// Encrypts through a one-off scheduled task. It deletes any stale log, registers a task
        /// that runs the encrypt command, then polls the log every half second. It returns the
        /// parsed encrypted password, or an empty string when the log never appears, logon fails or
        /// the time limit passes.
        /// </summary>
        public static string EncryptPassword(string user, string password, string workingFolder, bool isIrisVersion4X, ILoggingService loggingService)
        {
            // Only GetIrisTaskPath is used here, without the Corema fallback of the direct
            // variant.
            var irisTaskPath = FileHelpers.GetIrisTaskPath();
            var logFile = FileHelpers.Combine(workingFolder, "ENCRYPT_REQUEST.log");
            if (File.Exists(logFile))
            {
                File.Delete(logFile);
            }
            var parameters = @"encrypt -u " + QuoteArgument(user) + @" -p " + QuoteArgument(password) + @" -l """ + logFile + @"""";
            // Disposing both objects at the end of the using block does not unregister the task;
            // that is done by the explicit DeleteTask calls.
            using (var task = new TaskService())
            using (var td = CreateNewEncryptionTask(task))
            {
                loggingService.Info("Starting password encryption");
                td.Actions.Add(new ExecAction(irisTaskPath, parameters, workingFolder));
                // Registration triggers the task for immediate, single execution.
                task.RootFolder.RegisterTaskDefinition(EncryptionTaskName, td);
                var i = 0;
                // The deadline comes from the single trigger CreateNewEncryptionTask added: now
                // plus 2 minutes.
                var deadline = DateTime.UtcNow + td.Triggers[0].ExecutionTimeLimit;
                while (true)
                {
                    loggingService.Info(@"Password encryption, waiting for result: " + i);
                    // Waits before every check, including the first, so no check happens earlier
                    // than half a second after registration.
                    Thread.Sleep(500);
                    var exists = File.Exists(logFile);
                    i++;
                    // Once the log exists, this check no longer ends the loop, and the polling
                    // continues until the success or failure text appears or the task's execution
                    // time limit has passed.
                    if (!exists && i < 20)
                    {
                        continue;
                    }
                    // Reached when the log still does not exist after 20 polls, about 10 seconds
                    // in.
                    if (!exists)
                    {
                        task.RootFolder.DeleteTask(EncryptionTaskName, false);
                        loggingService.Info("Password encryption, log missing");
                        return string.Empty;
                    }
                    try
                    {
                        // Reading can fail while the external program still has the log open; the
                        // IOException is swallowed and the loop polls again.
                        var fileText = File.ReadAllText(logFile);
                        if (fileText.Contains("User logon failed"))
                        {
                            loggingService.Info("Password encryption, User logon failed");
                            // The task is not deleted on this path; it stays registered until the
                            // next CreateNewEncryptionTask call removes it.
                            return string.Empty;
                        }
                        if (fileText.Contains("Task success"))
                        {
                            task.RootFolder.DeleteTask(EncryptionTaskName, false);
                            loggingService.Info("Password encryption, success");
                            // Parsed the same way as in EncryptPasswordDirect: the first line
                            // holding the marker, with the text after it kept untrimmed.
                            var lineWithResult = fileText.Split(Environment.NewLine.ToCharArray()).First(l => l.Contains("Encrypted password:"));
                            var encryptedPassword = lineWithResult.Substring(lineWithResult.IndexOf("Encrypted password:", StringComparison.Ordinal) + "Encrypted password:".Length);
                            if(isIrisVersion4X)
                            {
                                // Drops the final character. Example: abc. becomes abc.
                                return encryptedPassword.Substring(0, encryptedPassword.Length - 1);
                            }
                            return encryptedPassword;
                        }
                    }
                    catch (IOException)
                    {

                    }
                    // Checked only after a read finds neither marker. With a 2 minute limit and
                    // half-second sleeps, that allows roughly 240 polls.
                    if (DateTime.UtcNow > deadline)
                    {
                        task.RootFolder.DeleteTask(EncryptionTaskName, false);
                        loggingService.Info("Password encryption, no result");
                        return string.Empty;
                    }
                }
            }
        }
    }
}
