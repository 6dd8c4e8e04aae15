/*
 * Declares external tasks: password encryption, import, analysis, cleanup, fixes for new items,
 * images, event entries, inspection and task items, and fetching new object, item and event ids.
 * EncryptPassword and ImportTask share TaskArgs, and the item and event id calls share
 * GetNewIdArgs. Every method returns void, so the Action<ProcessArgs> is the only channel back
 * that the signatures offer.
 */
using System;

namespace SolbeTo.Services
{
    public interface IExternalTaskService
    {
        void EncryptPassword(TaskArgs args, Action<ProcessArgs> process);
        void ImportTask(TaskArgs args, Action<ProcessArgs> process);
        void Analyze(AnalyzeArgs args, Action<ProcessArgs> process);
        void Cleanup(CleanupArgs args, Action<ProcessArgs> process);
        void FixNewItems(FixNewItemsArgs args, Action<ProcessArgs> process);
        void FixNewImages(FixNewImagesArgs args, Action<ProcessArgs> process);
        void FixNewEventEntries(FixNewEventsEntriesArgs args, Action<ProcessArgs> process);
        void GetNewObjectId(GetNewObjectIdArgs args, Action<ProcessArgs> process);
        void GetNewItemId(GetNewIdArgs args, Action<ProcessArgs> process);
        void GetNewEventId(GetNewIdArgs args, Action<ProcessArgs> process);
        void FixNewInspectionItems(FixNewInspectionItemArgs args, Action<ProcessArgs> process);
        void FixNewTaskItems(FixNewTaskItemArgs args, Action<ProcessArgs> process);
    }
}
