using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DryIoc;
using NLog;
using SolbeTo.Services;
using SolbeTo.ViewModels;
using LorreLio.Repositories.SolrivoV2;
using TellaZo.DataLayer.Model;

namespace SolbeTo.Batch
{
    /// <summary>
    /// Batch mode, as the synchronizer plug-in of the Iris desktop starts it:
    /// <c>OP:SYNC C:&lt;collId&gt;</c> sends the collection's handheld uploads to the inbox,
    /// <c>OP:CLOUDDATASETS C:&lt;collId&gt;</c> builds and uploads the collection's dataset. Progress
    /// lines go to the console, which the plug-in shows, and the exit code is the inbox job id
    /// (0 when no job was made).
    /// </summary>
    public static class BatchEntryPoint
    {
        public const string Sync = "SYNC";
        public const string CloudDatasets = "CLOUDDATASETS";

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Runs on a pool thread beside the start-up of the shell: it waits until the start-up has
        /// signed the user on, runs the licence checks of the main window and then the operation.
        /// The sign-on comes before the start-up's version check, so the batch checks the version
        /// itself.
        /// </summary>
        public static void Run(IContainer container, string[] args)
        {
            var jobId = 0;
            try
            {
                var (operation, collectionId) = Parse(args);
                var globalsService = container.Resolve<IGlobalsService>();
                while (string.IsNullOrEmpty(globalsService.PersInit))
                {
                    Thread.Sleep(500);
                }

                if (container.Resolve<ISolrivoVersionService>().CanRunThisVersion().Result.StopAppWithCriticalError)
                {
                    throw new InvalidOperationException(Properties.Resources.VersionCheckCriticalMessage);
                }

                var mainWindowViewModel = container.Resolve<MainWindowViewModel>();
                // A refused licence check has already been told and ends the app.
                if (Application.Current.Dispatcher.Invoke(() => mainWindowViewModel.Init()).Result)
                {
                    jobId = operation == Sync
                        ? SyncUploads(container, collectionId).Result
                        : UploadDataset(container, globalsService, collectionId).Result;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Batch run failed");
                Console.WriteLine(e.GetBaseException().Message);
            }

            Console.WriteLine($"Job: {jobId}");
            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown(jobId));
        }

        /// <summary>
        /// Reads the operation (<c>OP:SYNC</c> or <c>OP:CLOUDDATASETS</c>) and the collection id
        /// (<c>C:42</c>), in any order.
        /// </summary>
        public static (string Operation, int CollectionId) Parse(string[] args)
        {
            var operation = args.Where(a => a.StartsWith("OP:")).Select(a => a.Substring(3)).FirstOrDefault();
            if (operation != Sync && operation != CloudDatasets)
            {
                throw new ArgumentException($"Unknown operation: {string.Join(" ", args)}");
            }

            var collection = args.Where(a => a.StartsWith("C:")).Select(a => a.Substring(2)).FirstOrDefault();
            if (!int.TryParse(collection, out var collectionId))
            {
                throw new ArgumentException($"No collection id: {string.Join(" ", args)}");
            }

            return (operation, collectionId);
        }

        private static async Task<int> SyncUploads(IContainer container, int collectionId)
        {
            var viewModel = container.Resolve<ReadyForInboxViewModel>();
            using (ReportProgress(viewModel))
            {
                await viewModel.RefreshUploadsListBatch();
                foreach (var upload in viewModel.UploadedRecords)
                {
                    upload.IsSelected = upload.CollectionId == collectionId;
                }

                Console.WriteLine($"Uploads of collection {collectionId}: {viewModel.UploadedRecords.Count(u => u.IsSelected)}");
                await viewModel.ExecuteSyncBatch();
                return viewModel.JobId;
            }
        }

        /// <summary>
        /// Builds the dataset with the options that the upload dialog last saved, in both
        /// versions, the newer first, as the dialog's first choice does.
        /// </summary>
        private static async Task<int> UploadDataset(IContainer container, IGlobalsService globalsService, int collectionId)
        {
            var collection = (await container.Resolve<ICollectionService>().GetAllCollectionsAsync())
                .First(c => c.CollID == collectionId);

            // Handheld users must be in the cloud before private datasets are uploaded.
            var users = container.Resolve<IUsersService>().GetHandheldUserList(globalsService.CustomerId);
            if (!users.Any())
            {
                Console.WriteLine(Properties.Resources.NoValidCustomerUsersError);
                return 0;
            }

            await container.Resolve<IDatasetServices>().SendUsersToCloudDatabase(users);

            var options = new UploadDatasetDialogViewModel();
            var viewModel = container.Resolve<CloudDatasetViewModel>();
            using (ReportProgress(viewModel))
            {
                foreach (var model in new[] { DataSetModelEnum.ClassSolrivo2, DataSetModelEnum.Default })
                {
                    var uploaded = await viewModel.CreateNewDataSetBatchAsync(collection,
                        options.RemoveAfterDays ? options.AvailableDays : 0, options.OpenEventsOnly, options.YearsEvents,
                        globalsService.InstitutionGuid.ToString(), false, collection.CollName, options.MaxImageRank,
                        PublishRestriction.None, model);
                    Console.WriteLine($"{collection.CollName} ({model}): {(uploaded ? "uploaded" : "failed")}");
                }
            }

            return 0;
        }

        /// <summary>
        /// Writes each wait and error message of the view model to the console until disposed.
        /// </summary>
        private static IDisposable ReportProgress(BaseViewModel viewModel)
        {
            void Write(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                var text = e.PropertyName == nameof(BaseViewModel.WaitMessage) ? viewModel.WaitMessage
                    : e.PropertyName == nameof(BaseViewModel.ErrorMessage) ? viewModel.ErrorMessage : null;
                if (!string.IsNullOrEmpty(text))
                {
                    Console.WriteLine(text);
                }
            }

            viewModel.PropertyChanged += Write;
            return Internal.ScopeExit.OnExitScope(() => viewModel.PropertyChanged -= Write);
        }
    }
}
