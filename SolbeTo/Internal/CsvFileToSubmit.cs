/*
 * Holds one CSV file queued for submission with its collection, upload record, flags, error text
 * and converted path; kind properties test the file name prefix, and two methods cut ids out of
 * marked segments of the name.
 */
using SolbeTo.Services;

namespace SolbeTo.Internal
{
    public class CsvFileToSubmit
    {
        public bool IsProcessed { get; set; }
        public bool IsNew { get; set; }
        public int Collection { get; set; }
        public UploadRecord UploadRecord { get; set; }

        public string FileName { get; set; }

        public string Error { get; set; }

        public bool IsValid => string.IsNullOrEmpty(Error);

        public string ErrorReport =>
            $"Collection: {Collection}, File: {FileName}, Error: {Error}";

        public bool IsAccession => FileName.StartsWith("ACCESSION_") || FileName.StartsWith("NEWACCESSION_");
        public bool IsItem => FileName.StartsWith("ITEM_") || FileName.StartsWith("NEWITEM_");
        public bool IsImage => FileName.StartsWith("IMAGE_");

        /// <summary>
        /// The trailing underscore keeps kinds apart: "TASKENTRY_x" fails the "TASK_" test, so
        /// IsTask and IsTaskEntry never both hold; the same holds for the inspection pair.
        /// </summary>
        public bool IsTask => FileName.StartsWith("TASK_") || FileName.StartsWith("NEWTASK_");

        public bool IsTaskEntry => FileName.StartsWith("TASKENTRY_") || FileName.StartsWith("NEWTASKENTRY_");

        public bool IsInspection => FileName.StartsWith("INSPECTION_") || FileName.StartsWith("NEWINSPECTION_");

        public bool IsInspectionEntry => FileName.StartsWith("NEWINSPECTIONENTRY_") || FileName.StartsWith("INSPECTIONENTRY_");

        public string GetItemNo()
        {
            // Example: "NEWITEM_itemno3_itemid9.csv" leaves "3_itemid9.csv", which is cut at its
            // first underscore to "3".
            if (FileName.Contains("_itemno"))
            {
                var itemNo = FileName.Substring(FileName.IndexOf("_itemno", System.StringComparison.Ordinal) + "_itemno".Length);

                if (itemNo.Contains("_itemid"))
                    itemNo = itemNo.Substring(0, itemNo.IndexOf('_'));
                // TrimEnd strips any trailing run of the characters '.', 'c', 's' and 'v', so
                // "3.csv" becomes "3".
                return itemNo.TrimEnd(".csv".ToCharArray());
            }

            return string.Empty;
        }

        public string GetObjectId()
        {
            if (FileName.Contains("_objectid"))
            {
                var start = FileName.IndexOf("_objectid", System.StringComparison.Ordinal) + "_objectid".Length;
                // With no later underscore the id runs to the end of the name:
                // "ACCESSION_objectid7.csv" gives "7.csv", then "7" after trimming.
                var end = FileName.IndexOf('_', start);
                if (end < 0)
                    end = FileName.Length;
                var objectId = FileName.Substring(start, end - start);
                return objectId.TrimEnd(".csv".ToCharArray());
            }

            return string.Empty;
        }

        public string ConvertedFilePath { get; set; }

    }
}
