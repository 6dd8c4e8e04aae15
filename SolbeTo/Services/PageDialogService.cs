/*
 * Shows the app's dialogs, message boxes and file and folder pickers, and turns what the user did
 * into plain values: a bool, the dialog's view model, a string or null, a count, or a tuple. Each
 * dialog is opened through ShowModal and each message box through ShowMessageBox. Both of these,
 * and the two pickers, attach the main window as owner whenever the Owner property finds it
 * visible and reachable. View models, and the dialogs that need injected parts, come from the
 * DryIoc container; the other dialogs are created directly with new.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using DryIoc;
using LorreLio.AppServer.ServiceModel.Services;
using SolbeTo.Properties;
using SolbeTo.ViewModels;
using SolbeTo.Views;
using SolbeTo.Win32;
using TellaZo.DataLayer.Model;

namespace SolbeTo.Services
{
    /// <summary>
    /// Opens each dialog modally over the main window, once that window is on screen (before, as
    /// during the start-up steps, or off the UI thread, as in batch mode, a dialog has no owner).
    /// </summary>
    public class PageDialogService : IPageDialogService
    {
        /// <summary>
        /// Resolves view models and the dialogs that are built with injected dependencies.
        /// </summary>
        private readonly IContainer _container;

        public PageDialogService(IContainer container)
        {
            _container = container;
        }

        private static Window Owner
        {
            // Read again on each access, so one call may look it up several times. A main window
            // that is hidden, or one that cannot be reached from the calling thread, gives null.
            get
            {
                // The main window may only be read on its own thread.
                var mainWindow = Application.Current?.Dispatcher.CheckAccess() == true ? Application.Current.MainWindow : null;
                return mainWindow != null && mainWindow.IsVisible ? mainWindow : null;
            }
        }

        /// <summary>
        /// Returns true only when the dialog closes with DialogResult true; a false or null result,
        /// as on cancel, gives false. With setOwner false the dialog has no owner even when the
        /// main window is visible.
        /// </summary>
        private static bool ShowModal(Window dialog, bool setOwner = true)
        {
            // The check against the dialog itself stops a window from being made its own owner,
            // which WPF refuses.
            if (setOwner && Owner != null && Owner != dialog)
            {
                dialog.Owner = Owner;
            }

            return dialog.ShowDialog() == true;
        }

        public bool ShowLogon()
        {
            // Returns only whether the logon dialog closed with true; the logon details stay in
            // the resolved view model.
            return ShowModal(new LogonDialog { DataContext = _container.Resolve<LogonDialogViewModel>() });
        }

        public UploadDatasetDialogViewModel ShowNewDatasetDialog(bool isPublicData, string gardenName, bool legacyLicences, bool hasLegacyLicences, bool noLicences, string dsVersion)
        {
            // legacyLicences only switches on the older-app message. The version text set below is
            // chosen first by dsVersion, then by hasLegacyLicences, then by noLicences. For
            // example, an unknown dsVersion with both flags false gives the text for both
            // versions.
            var viewModel = new UploadDatasetDialogViewModel
            {
                IsPublicData = isPublicData,
                GardenName = gardenName,
                ShowLegacyAppMessage = legacyLicences
            };
            // Devices that all run the older app take only Solrivo 4; devices of which none needs
            // an app licence take Solrivo 5; a mix takes both. The dataset's own version wins.
            viewModel.DatasetVersion = dsVersion == CloudDatasetVersions.Version4 ? Resources.DatasetVersionSolrivo4
                : dsVersion == CloudDatasetVersions.Version5 ? Resources.DatasetVersionSolrivo5
                : hasLegacyLicences ? Resources.DatasetVersionSolrivo4
                : noLicences ? Resources.DatasetVersionSolrivo5
                : Resources.DatasetVersionBoth;
            // Resolved from the container and given its view model before it is shown.
            var dialog = _container.Resolve<UploadDatasetDialog>();
            dialog.DataContext = viewModel;
            ShowModal(dialog);
            // The view model is returned whatever the outcome, so the caller reads both the result
            // and the entries from it.
            return viewModel;
        }

        public UploadMapDialogViewModel ShowNewMapDialog(ObservableCollection<Collection> collections)
        {
            var viewModel = new UploadMapDialogViewModel();
            var dialog = _container.Resolve<UploadMapDialog>();
            dialog.DataContext = viewModel;
            // Init fills the collection choices before the modal loop starts; the choices made are
            // read from the returned view model.
            dialog.Init(collections);
            ShowModal(dialog);
            return viewModel;
        }

        public string ShowEditMapNameDialog(string oldName)
        {
            // A map name may not be left empty, unlike the asset name, notes and group, which pass
            // true.
            return EditString(oldName, Resources.RenameOfflineMapDialogTitle, Resources.RenameOfflineMapLabel, false);
        }

        public string ShowEditAssetNameDialog(string oldName)
        {
            return EditString(oldName, Resources.EditAssetNameTitle, Resources.EditAssetLabel, true);
        }

        public string ShowEditLicenseNotesDialog(string oldValue)
        {
            return EditString(oldValue, Resources.EditNotes, Resources.EditAssetLabel, true);
        }

        public string ShowEditLicenseGroupDialog(string oldValue)
        {
            return EditString(oldValue, Resources.EditGroupTitle, Resources.EditAssetLabel, true);
        }

        /// <summary>
        /// Null when cancelled, else the trimmed text.
        /// </summary>
        private string EditString(string value, string title, string label, bool allowEmptyValue)
        {
            // Resolved anew for each edit. AllowEmptyValue and the text, title and label must all
            // be set before the dialog is shown.
            var dialog = _container.Resolve<EditStringDialog>();
            dialog.AllowEmptyValue = allowEmptyValue;
            dialog.SetText(value, title, label, 0);
            ShowModal(dialog);
            // The dialog's own Result decides the outcome, not the value that ShowModal returns.
            return dialog.Result ? dialog.GetText() : null;
        }

        public void ShowError(Exception exception)
        {
            // Only the message is shown; the exception's type and stack trace are not.
            ShowError(exception.Message);
        }

        public void ShowError(string message)
        {
            ShowMessageBox(message, Resources.GlobalExceptionTitle, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public bool AsQuestion(string question, string title)
        {
            // No, and closing the box without an answer, both give false.
            return ShowMessageBox(question, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public void Show(string message, string title)
        {
            ShowMessageBox(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private static MessageBoxResult ShowMessageBox(string message, string title, MessageBoxButton buttons, MessageBoxImage image)
        {
            // Without an owner the box is shown unowned, for example during start-up or off the UI
            // thread.
            return Owner != null
                ? MessageBox.Show(Owner, message, title, buttons, image)
                : MessageBox.Show(message, title, buttons, image);
        }

        /// <summary>
        /// For longer texts, which can be scrolled and copied.
        /// </summary>
        public void ShowWindow(string message, string title)
        {
            var dialog = new ShowMessageDialog();
            dialog.Init(message, title);
            ShowModal(dialog);
        }

        public string SelectMapFile()
        {
            return SelectFile(Resources.OfflineMapUploadDialogTitle, Resources.OfflineMapsFilter);
        }

        public string SelectUploadFile()
        {
            // No title and no filter, so the dialog shows its defaults and accepts any file type.
            return SelectFile(null, null);
        }

        public string SelectInboxFile()
        {
            // The same picker as SelectUploadFile, with the same defaults.
            return SelectFile(null, null);
        }

        /// <summary>
        /// Null when cancelled.
        /// </summary>
        private static string SelectFile(string title, string filter)
        {
            // CheckFileExists makes the dialog refuse a name that does not exist, so a path it
            // returns named an existing file when it was chosen.
            var dialog = new Microsoft.Win32.OpenFileDialog { CheckFileExists = true };
            if (title != null)
            {
                dialog.Title = title;
            }

            if (filter != null)
            {
                dialog.Filter = filter;
            }

            // ShowDialog returns a nullable bool, and only true counts as a choice.
            var result = Owner != null ? dialog.ShowDialog(Owner) : dialog.ShowDialog();
            return result == true ? dialog.FileName : null;
        }

        /// <summary>
        /// Null when cancelled.
        /// </summary>
        public string SelectExportFolder(string folder)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = folder })
            {
                // A Windows Forms dialog cannot take a WPF window as owner directly, so the owner
                // is wrapped in Wpf32Window. The using block disposes the dialog afterwards.
                var result = Owner != null ? dialog.ShowDialog(new Wpf32Window(Owner)) : dialog.ShowDialog();
                return result == System.Windows.Forms.DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        /// <summary>
        /// 0 when cancelled.
        /// </summary>
        public int ShowLicenceRequest()
        {
            var viewModel = new NewLicencesDialogViewModel();
            ShowModal(new NewLicencesDialog { DataContext = viewModel });
            // A quantity is returned only when the view model's Result is set; in every other case
            // the result is 0.
            return viewModel.Result ? viewModel.Quantity : 0;
        }

        public void ShowAboutPage()
        {
            ShowModal(new AboutPage());
        }

        public void ShowActivation(string code)
        {
            var dialog = new BarcodeDialog();
            dialog.SetBarcode(code);
            ShowModal(dialog);
        }

        /// <summary>
        /// True when the settings were saved.
        /// </summary>
        public bool ShowSettingsDialog()
        {
            return ShowModal(new PendingChangesSettingsDialog());
        }

        public (bool result, bool accessions, bool items, bool images, bool tasks, bool inspections) ShowExportToCsvDialog()
        {
            // The flags are read from the dialog after it has closed. Accepted carries the
            // outcome, not the value that ShowModal returns.
            var dialog = new ExportToCsvDialog();
            ShowModal(dialog);
            dialog.Close();
            return (dialog.Accepted, dialog.ExportAccessions, dialog.ExportItems, dialog.ExportImages, dialog.ExportTasks, dialog.ExportInspections);
        }

        public void ShowExportToCsvSummary(string text, string outputFolder)
        {
            var dialog = new ExportToCsvSummary();
            dialog.SetText(text, outputFolder);
            ShowModal(dialog);
            dialog.Close();
        }

        public void ShowChangePincode()
        {
            var dialog = new ChangePincodeDialog { DataContext = _container.Resolve<ChangePincodeDialogViewModel>() };
            ShowModal(dialog);
            dialog.Close();
        }

        public void ShowBatchProcessingDialog()
        {
            ShowModal(new BatchProcessingDialog());
        }

        public bool ShowEditConnectionString(string connectionString, bool setOwner = true)
        {
            var dialog = new ConnectionStringDialog(ConnectionStringViewModel(connectionString));
            // An empty string preselects entry 1 of DatabaseTypes and any other string preselects
            // entry 3.
            dialog.DatabaseTypes.SelectedIndex = string.IsNullOrEmpty(connectionString) ? 1 : 3;
            // Returns true when the dialog closes with true. setOwner false shows it unowned even
            // if the main window is visible.
            return ShowModal(dialog, setOwner);
        }

        /// <summary>
        /// An upgraded install has no connection string yet, so it is asked for in the setup
        /// wizard's step.
        /// </summary>
        public bool ShowEditConnectionStringForUsersUpgradingFromFormerAppManager(string connectionString, bool setOwner = true)
        {
            // The same view model and preselection as ShowEditConnectionString, but shown in the
            // setup wizard's window.
            var dialog = new InitialisationDialogStep2(ConnectionStringViewModel(connectionString));
            dialog.DatabaseTypes.SelectedIndex = string.IsNullOrEmpty(connectionString) ? 1 : 3;
            return ShowModal(dialog, setOwner);
        }

        /// <summary>
        /// A given string is offered for editing as a custom one.
        /// </summary>
        private static ConnectionStringDialogViewModel ConnectionStringViewModel(string connectionString)
        {
            return new ConnectionStringDialogViewModel { CustomConnectionString = connectionString };
        }

        public (bool ok, string userName, string pass, bool remember) AskForCredentials(bool showErrorMessage, bool showRolesError, string collectionName)
        {
            var dialog = new PendingChangesCredentialsDialog();
            // Each error line stays as the dialog defines it unless it is asked for here; the
            // roles message names the given collection.
            if (showErrorMessage)
            {
                dialog.Error.Text = Resources.InvalidLoginMessage;
                dialog.Error.Visibility = Visibility.Visible;
            }

            if (showRolesError)
            {
                dialog.RolesError.Text = string.Format(Resources.SubmitPendingChangesAccessError, collectionName);
                dialog.RolesError.Visibility = Visibility.Visible;
            }

            var ok = ShowModal(dialog);
            // The name and password are read even after a cancel, so callers must check ok first.
            // A null RememberMe counts as false.
            return (ok, dialog.SessionLoginId, dialog.SessionPassword, dialog.RememberMe == true);
        }
    }
}
