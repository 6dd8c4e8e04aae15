using System;
using System.Linq;

namespace SolbeTo.Services
{
    /// <summary>
    /// Builds the command line of each step of a submission: the import of one CSV file by the Iris
    /// task program, and the steps this program runs under its command words, their arguments in the
    /// order App.OnStartup reads them. The arguments are quoted for cmd, which runs the lines of the
    /// scheduled batch; the record uuids are passed as they come, the scheduler quotes them itself.
    /// </summary>
    public class ExternalTaskService : IExternalTaskService
    {
        public void EncryptPassword(TaskArgs args, Action<ProcessArgs> process)
        {
            Run(args, process, Line("ENCRYPT", args.User, args.Password, args.LogPath));
        }

        /// <summary>
        /// "import -u user -p password -c collection -f file.csv -l file.log", and "-a" to commit the
        /// imported rows; file and log are relative to the working folder.
        /// </summary>
        public void ImportTask(TaskArgs args, Action<ProcessArgs> process)
        {
            Run(args, process, Line("import -u", args.User) + Line(" -p", args.Password) + Line(" -c", args.CollectionId)
                               + Line(" -f", args.File) + Line(" -l", args.LogPath) + (args.AutoCommit ? " -a" : string.Empty));
        }

        public void Analyze(AnalyzeArgs args, Action<ProcessArgs> process)
        {
            Run(args, process, Line("PENDINGCHANGESANALYZE", args.WorkingFolder, args.Identifier, args.CollectionId, args.RecordUuId, args.LogPath,
                args.PartialSubmission ? "1" : "0"));
        }

        public void Cleanup(CleanupArgs args, Action<ProcessArgs> process)
        {
            Run(args, process, Line("PENDINGCHANGESCLEANUP", args.WorkingFolder, args.Identifier) + " " + args.RecordUuIds);
        }

        public void FixNewItems(FixNewItemsArgs args, Action<ProcessArgs> process)
        {
            Run(args, process, Line("PENDINGCHANGESFIXNEWITEMS", args.WorkingFolder, args.Identifier, args.FileName, args.ItemNo, args.OldObjectId,
                args.ObjectIdFileName, args.CollectionId, args.SqliteDbPath));
        }

        public void FixNewImages(FixNewImagesArgs args, Action<ProcessArgs> process)
        {
            Run(args, process, Line("PENDINGCHANGESFIXNEWIMAGES", args.WorkingFolder, args.Identifier, args.FileName, args.CollectionId, args.ItemNo,
                args.OldObjectId, args.ObjectIdFileName, args.ItemIdFileName, args.SqliteDbPath));
        }

        public void FixNewEventEntries(FixNewEventsEntriesArgs args, Action<ProcessArgs> process)
        {
            Run(args, process, Line("PENDINGCHANGESFIXNEWEVENTENTRIES", args.WorkingFolder, args.Identifier, args.FileName, args.ItemNo,
                args.OldObjectId, args.ObjectIdFileName, args.ItemIdFileName, args.SqliteDbPath));
        }

        public void GetNewObjectId(GetNewObjectIdArgs args, Action<ProcessArgs> process)
        {
            Run(args, process, Line("PENDINGCHANGESNEWOBJECTID", args.WorkingFolder, args.Identifier, args.AccUuId, args.FileName));
        }

        public void GetNewItemId(GetNewIdArgs args, Action<ProcessArgs> process)
        {
            Run(args, process, Line("PENDINGCHANGESNEWITEMID", args.WorkingFolder, args.Identifier, args.FileName, args.Collection));
        }

        public void GetNewEventId(GetNewIdArgs args, Action<ProcessArgs> process)
        {
            Run(args, process, Line("PENDINGCHANGESNEWEVENTID", args.WorkingFolder, args.Identifier, args.FileName, args.Collection));
        }

        public void FixNewInspectionItems(FixNewInspectionItemArgs args, Action<ProcessArgs> process)
        {
            Run(args, process, Line("PENDINGCHANGESFIXNEWINSPECTIONITEMS", args.WorkingFolder, args.Identifier, args.FileName, args.OldEventId,
                args.EventIdFileName, args.CollectionId, args.SqliteDbPath));
        }

        public void FixNewTaskItems(FixNewTaskItemArgs args, Action<ProcessArgs> process)
        {
            Run(args, process, Line("PENDINGCHANGESFIXNEWTASKITEMS", args.WorkingFolder, args.Identifier, args.FileName, args.OldEventId,
                args.EventIdFileName, args.CollectionId, args.SqliteDbPath));
        }

        private static string Line(string command, params string[] values)
        {
            return command + string.Concat(values.Select(v => " " + TaskSchedulerService.QuoteArgument(v)));
        }

        private static void Run(ExternalTaskArgs args, Action<ProcessArgs> process, string commandLine)
        {
            process(new ProcessArgs { AppPath = args.AppPath, Args = commandLine, WorkingFolder = args.WorkingFolder });
        }
    }
}
