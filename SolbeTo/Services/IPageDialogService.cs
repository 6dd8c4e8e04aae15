using System;
using System.Collections.ObjectModel;
using LorreLio.AppServer.ServiceModel.DataLayer;
using SolbeTo.ViewModels;
using TellaZo.DataLayer.Model;

namespace SolbeTo.Services
{
    /// <summary>
    /// Declares the dialogs and message boxes the application shows: logon, dataset and map upload,
    /// name and note editors, errors, questions, file and folder pickers, licence request,
    /// activation, settings, CSV export, PIN change, batch processing, connection string editors
    /// and a credentials prompt.
    /// </summary>
    public interface IPageDialogService
    {
        bool ShowLogon();
        /// <summary>
        /// The dataset and map upload dialogs return their view model instead of a flag or a
        /// string.
        /// </summary>
        UploadDatasetDialogViewModel ShowNewDatasetDialog(bool isPublicData, string gardenName, bool legacyLicences, bool hasLegacyLicences, bool noLicences, string dsVersion);
        UploadMapDialogViewModel ShowNewMapDialog(ObservableCollection<Collection> collections);
        /// <summary>
        /// Each edit dialog takes the old value and returns a string.
        /// </summary>
        string ShowEditMapNameDialog(string oldName);
        string ShowEditAssetNameDialog(string oldName);
        string ShowEditLicenseNotesDialog(string oldValue);
        string ShowEditLicenseGroupDialog(string oldValue);
        void ShowError(Exception exception);
        void ShowError(string message);
        bool AsQuestion(string question, string title);
        void Show(string message, string title);
        void ShowWindow(string message, string title);
        string SelectMapFile();
        string SelectUploadFile();
        string SelectInboxFile();
        string SelectExportFolder(string folder);
        int ShowLicenceRequest();
        void ShowAboutPage();
        void ShowActivation(string code);
        bool ShowSettingsDialog();
        (bool result, bool accessions, bool items, bool images, bool tasks, bool inspections) ShowExportToCsvDialog();
        void ShowExportToCsvSummary(string text, string outputFolder);
        void ShowChangePincode();
        void ShowBatchProcessingDialog();
        /// <summary>
        /// Both connection string editors default setOwner to true.
        /// </summary>
        bool ShowEditConnectionString(string connectionString, bool setOwner = true);
        bool ShowEditConnectionStringForUsersUpgradingFromFormerAppManager(string connectionString, bool setOwner = true);
        (bool ok, string userName, string pass, bool remember) AskForCredentials(bool showErrorMessage, bool showRolesError, string collectionName);
    }
}
