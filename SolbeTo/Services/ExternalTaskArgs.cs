namespace SolbeTo.Services
{
    /// <summary>
    /// A process that IExternalTaskService built: the program, its command line and the folder it
    /// runs in.
    /// </summary>
    public class ProcessArgs
    {
        public string AppPath { get; set; }
        public string Args { get; set; }
        public string WorkingFolder { get; set; }
    }

    /// <summary>
    /// What every external step gets: the program to start, the task it belongs to and the
    /// working folder that holds its files.
    /// </summary>
    public abstract class ExternalTaskArgs
    {
        public string AppPath { get; set; }
        public string Identifier { get; set; }
        public string WorkingFolder { get; set; }
    }

    /// <summary>
    /// One import of a CSV file by the records system's task program.
    /// </summary>
    public class TaskArgs : ExternalTaskArgs
    {
        public string User { get; set; }
        public string Password { get; set; }
        public string LogPath { get; set; }
        public string CollectionId { get; set; }
        public string File { get; set; }
        public bool AutoCommit { get; set; }
    }

    public class AnalyzeArgs : ExternalTaskArgs
    {
        public string CollectionId { get; set; }
        public string LogPath { get; set; }
        public string RecordUuId { get; set; }
        public bool PartialSubmission { get; set; }
    }

    public class CleanupArgs : ExternalTaskArgs
    {
        public string RecordUuIds { get; set; }
    }

    public class GetNewObjectIdArgs : ExternalTaskArgs
    {
        public string AccUuId { get; set; }
        public string FileName { get; set; }
    }

    public class GetNewIdArgs : ExternalTaskArgs
    {
        public string FileName { get; set; }
        public string Collection { get; set; }
    }

    /// <summary>
    /// The fix steps rewrite a CSV file with the ids that earlier steps wrote to the id files.
    /// </summary>
    public abstract class FixNewArgs : ExternalTaskArgs
    {
        public string FileName { get; set; }
        public string SqliteDbPath { get; set; }
    }

    public class FixNewItemsArgs : FixNewArgs
    {
        public string ItemNo { get; set; }
        public string OldObjectId { get; set; }
        public string CollectionId { get; set; }
        public string ObjectIdFileName { get; set; }
    }

    public class FixNewImagesArgs : FixNewItemsArgs
    {
        public string ItemIdFileName { get; set; }
    }

    public class FixNewEventsEntriesArgs : FixNewImagesArgs
    {
    }

    public class FixNewInspectionItemArgs : FixNewArgs
    {
        public string OldEventId { get; set; }
        public string CollectionId { get; set; }
        public string EventIdFileName { get; set; }
    }

    public class FixNewTaskItemArgs : FixNewInspectionItemArgs
    {
    }
}
