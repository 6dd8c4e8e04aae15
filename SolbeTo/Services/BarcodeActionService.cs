/*
 * Exports the barcode value lists of the last selected collection to a CSV file with an Action and
 * a Value column. The user picks the folder first. Only then is the repository opened, the lists
 * read and the repository disposed, before the file is written. Each list becomes one row per
 * value, and its Action is the list's property name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CsvHelper;
using SolbeTo.Properties;
using TellaZo.DataLayer.Model;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;

namespace SolbeTo.Services
{
    /// <summary>
    /// The barcode actions are the value lists the repository reads for barcodes
    /// (GetBarcodeActionData): one line per value, with the list it belongs to.
    /// </summary>
    public class BarcodeActionService : IBarcodeActionService
    {
        private const string FileName = "BarcodeActions.csv";

        private readonly IGlobalsService _globalsService;
        private readonly IPageDialogService _pageDialogService;
        private readonly ILoggingService _loggingService;

        public BarcodeActionService(IGlobalsService globalsService, IPageDialogService pageDialogService, ILoggingService loggingService)
        {
            _globalsService = globalsService;
            _pageDialogService = pageDialogService;
            _loggingService = loggingService;
        }

        /// <summary>
        /// Writes the lists of the last selected collection to BarcodeActions.csv in a folder the
        /// user picks; nothing is written when no folder is picked.
        /// </summary>
        public void ExportToCsv()
        {
            // Falls back to the user's Documents folder when no export folder has been saved in
            // the settings.
            var startDirectory = string.IsNullOrEmpty(Settings.Default.ExportCsvFolder) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : Settings.Default.ExportCsvFolder;
            var folder = _pageDialogService.SelectExportFolder(startDirectory);
            if (string.IsNullOrEmpty(folder))
            {
                return;
            }

            BarcodeLists lists;
            // The repository is disposed as soon as the lists are read, so no connection stays
            // open while the file is written.
            using (var repo = new BriefcaseDataRepo("SERVER"))
            {
                lists = repo.GetBarcodeActionData(_globalsService.LastSelectedCollectionId);
            }

            var path = Path.Combine(folder, FileName);
            // StreamWriter replaces any existing BarcodeActions.csv in the chosen folder.
            using (var writer = new StreamWriter(path))
            using (var csv = new CsvWriter(writer))
            {
                // Header row; the rows below follow the order of the calls, one block per list.
                csv.WriteField("Action");
                csv.WriteField("Value");
                csv.NextRecord();

                // nameof supplies the Action text, e.g. every row of the PropMedium list has
                // PropMedium as its Action.
                WriteList(csv, nameof(lists.Propagule), lists.Propagule);
                WriteList(csv, nameof(lists.PropTreatment), lists.PropTreatment);
                WriteList(csv, nameof(lists.PropEnvironment), lists.PropEnvironment);
                WriteList(csv, nameof(lists.PropMedium), lists.PropMedium);
                WriteList(csv, nameof(lists.PropContainer), lists.PropContainer);
                WriteList(csv, nameof(lists.ItemLocationName), lists.ItemLocationName);
                WriteList(csv, nameof(lists.ItemLocation), lists.ItemLocation);
                WriteList(csv, nameof(lists.ItemLocationRef), lists.ItemLocationRef);
                WriteList(csv, nameof(lists.ItemLocationSubRef), lists.ItemLocationSubRef);
                WriteList(csv, nameof(lists.ItemStatus), lists.ItemStatus);
                WriteList(csv, nameof(lists.ItemCondition), lists.ItemCondition);
                WriteList(csv, nameof(lists.ItemLabelType1), lists.ItemLabelType1);
                WriteList(csv, nameof(lists.ItemLabelType2), lists.ItemLabelType2);
                WriteList(csv, nameof(lists.ItemLabelStatus1), lists.ItemLabelStatus1);
                WriteList(csv, nameof(lists.ItemLabelStatus2), lists.ItemLabelStatus2);
            }

            // This is logged after both writers are disposed, so by then the file is flushed and
            // closed.
            _loggingService.Info("Barcode actions exported to " + path);
        }

        private static void WriteList(CsvWriter csv, string action, IEnumerable<SelfPopList> values)
        {
            // Reduces SelfPopList items to their DropDownValue. A null list stays null, and the
            // string overload then writes nothing for it.
            WriteList(csv, action, values?.Select(v => v.DropDownValue));
        }

        private static void WriteList(CsvWriter csv, string action, IEnumerable<string> values)
        {
            // A null list counts as empty, so a list with no values adds no rows and raises no
            // error.
            foreach (var value in values ?? Enumerable.Empty<string>())
            {
                csv.WriteField(action);
                csv.WriteField(value);
                csv.NextRecord();
            }
        }
    }
}
