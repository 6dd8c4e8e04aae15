/*
 * Holds the outcome of submitting one CSV file: its kind, file name, job, object, item, event and
 * entry ids, and whether it succeeded. It also maps a file name to one of the kind constants by
 * its prefix.
 */
namespace SolbeTo.Internal
{
    public class SignalRecord
    {
        public string Type { get; set; }
        public string FileName { get; set; }

        public int JobId { get; set; }

        public int JobStatus { get; set; }

        public int ObjectId { get; set; }

        public string AccNoFull { get; set; }

        public string ItemAccNoFull { get; set; }

        public bool Succeeded { get; set; }

        public string ChangeUuid { get; set; }

        public string ItemNo { get; set; }

        public int EventId { get; set; }

        public int EventEntryID { get; set; }

        public int InspId { get; set; }

        /// <summary>
        /// Each kind equals a file name prefix without its trailing underscore; these are the same
        /// prefixes CsvFileToSubmit tests.
        /// </summary>
        public const string AccessionType = "ACCESSION";
        public const string NewAccessionType = "NEWACCESSION";
        public const string ItemType = "ITEM";
        public const string NewItemType = "NEWITEM";
        public const string ImageType = "IMAGE";
        public const string NewTaskType = "NEWTASK";
        public const string TaskType = "TASK";
        public const string NewTaskEntryType = "NEWTASKENTRY";
        public const string TaskEntryType = "TASKENTRY";
        public const string InspectionType = "INSPECTION";
        public const string NewInspectionType = "NEWINSPECTION";
        public const string InspectionEntryType = "INSPECTIONENTRY";
        public const string NewInspectionEntryType = "NEWINSPECTIONENTRY";

        /// <summary>
        /// Tests the prefixes in turn and returns the first match, and any other name throws
        /// NotImplementedException. Because each prefix ends in an underscore, the order does not
        /// change the result: "TASKENTRY_x" fails the "TASK_" test. For example,
        /// "NEWITEM_objectid5.csv" gives "NEWITEM".
        /// </summary>
        public static string ToRecordType(string csvFile)
        {
            if (csvFile.ToUpper().StartsWith("ACCESSION_"))
                return AccessionType;

            if (csvFile.ToUpper().StartsWith("NEWACCESSION_"))
                return NewAccessionType;

            // Only the two accession prefixes are upper-cased before testing; the rest must appear
            // in upper case as written, so "item_1.csv" throws.
            if (csvFile.StartsWith("ITEM_"))
                return ItemType;

            if (csvFile.StartsWith("NEWITEM_"))
                return NewItemType;

            if (csvFile.StartsWith("IMAGE_"))
                return ImageType;

            if (csvFile.StartsWith("TASK_"))
                return TaskType;

            if (csvFile.StartsWith("NEWTASK_"))
                return NewTaskType;

            if (csvFile.StartsWith("TASKENTRY_"))
                return TaskEntryType;

            if (csvFile.StartsWith("NEWTASKENTRY_"))
                return NewTaskEntryType;

            if (csvFile.StartsWith("INSPECTION_"))
                return InspectionType;

            if (csvFile.StartsWith("NEWINSPECTION_"))
                return NewInspectionType;

            if (csvFile.StartsWith("INSPECTIONENTRY_"))
                return InspectionEntryType;

            if (csvFile.StartsWith("NEWINSPECTIONENTRY_"))
                return NewInspectionEntryType;

            throw new System.NotImplementedException("Not implemented: " + csvFile);
        }
    }


}
