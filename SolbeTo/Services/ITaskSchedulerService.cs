/*
 * Declares task scheduler registrations for changed entities, for new entities and for cleanup.
 * The changed-entity registration takes an IEnumerable of CsvFileToSubmit and the new-entity
 * registration an IList. Both take credentials, a folder, a commit flag, a task id and a partial
 * flag. Cleanup takes the folder and a task id as well.
 */
using System;
using System.Collections.Generic;
using SolbeTo.Internal;
using Microsoft.Win32.TaskScheduler;

namespace SolbeTo.Services
{
    public interface ITaskSchedulerService
    {
        /// <summary>
        /// Check for existing tasks for cleanup of temporary files
        /// </summary>
        void Start();

        /// <summary>
        /// Execute all remaining tasks
        /// </summary>
        void Commit(string workingFolder);

        void AddScheduleRegistrationForChangedEntities(string user, string password, IEnumerable<CsvFileToSubmit> processingUnit,  string workingFolder, bool commitInIris, Guid taskIdentifier, 
            bool partial);

        void AddScheduleRegistrationForNewEntities(string user, string password, IList<CsvFileToSubmit>processingUnit,  string workingFolder, bool commitInIris, 
            Guid taskIdentifier, bool partial);

        void AddCleanupRegistration(string workingFolder, Guid taskIdentifier, List<CsvFileToSubmit> csvFileToSubmits);
    }
}
