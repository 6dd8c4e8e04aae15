/*
 * Lists, uploads, renames and deletes the customer's offline maps. RefreshMapsAsync fills _allMaps
 * with the server's non-deleted maps, joined to their collection names, and Search filters that
 * master list into the bound Maps collection. Each rename or delete that reaches the server, and
 * each successful upload, ends with that refresh. Collections is fetched only while it is still
 * null, so its being set marks that the first load has run. An upload keeps its
 * CancellationTokenSource in a field so that CancelProcess can stop the transfer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SolbeTo.Internal;
using SolbeTo.Properties;
using SolbeTo.Services;
using LorreLio.AppServer.ServiceModel.DataLayer;
using LorreLio.BusinessLayer.Services;
using Microsoft.WindowsAzure.Storage.Core.Util;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using ServiceStack;
using TellaZo.DataLayer.Model;
using StorageConstants = Microsoft.WindowsAzure.Storage.Shared.Protocol.Constants;

namespace SolbeTo.ViewModels
{
    /// <summary>
    /// The customer's offline maps: list, upload, rename and delete. The collection list is loaded
    /// once, on the first navigation, for the collection names and the upload dialog.
    /// </summary>
    public class OfflineMapsViewModel : SearchableBaseViewModel, INavigationAware
    {
        private readonly IOfflineMapsService _offlineMapsService;
        private readonly IPageDialogService _pageDialogService;
        private readonly ICollectionService _collectionService;
        private readonly ILoggingService _loggingService;
        /// <summary>
        /// Replaced for each upload and null until the first one; CancelProcess cancels whichever
        /// source is current.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Unfiltered list from the last refresh; Maps holds only the rows Search lets through, so
        /// changing the search text never needs a server call.
        /// </summary>
        private List<OfflineMapItemViewModel> _allMaps = new List<OfflineMapItemViewModel>();
        private ObservableCollection<OfflineMapItemViewModel> _maps = new ObservableCollection<OfflineMapItemViewModel>();
        private ObservableCollection<Collection> _collections;
        private bool _isAllItemsSelected;
        private DelegateCommand _refreshCommand;
        private DelegateCommand _uploadMapCommand;
        private DelegateCommand _renameMapCommand;
        private DelegateCommand _deleteMapCommand;

        public OfflineMapsViewModel(IOfflineMapsService offlineMapsService, IPageDialogService pageDialogService,
            ICollectionService collectionService, ILoggingService loggingService)
        {
            _offlineMapsService = offlineMapsService;
            _pageDialogService = pageDialogService;
            _collectionService = collectionService;
            _loggingService = loggingService;
        }

        public ObservableCollection<OfflineMapItemViewModel> Maps
        {
            get => _maps;
            set => SetProperty(ref _maps, value);
        }

        public ObservableCollection<Collection> Collections
        {
            get => _collections;
            set => SetProperty(ref _collections, value);
        }

        /// <summary>
        /// Setting this pushes the value to every listed map.
        /// </summary>
        public bool IsAllItemsSelected
        {
            get => _isAllItemsSelected;
            set
            {
                SetProperty(ref _isAllItemsSelected, value);
                // Only the rows currently shown in Maps are touched; maps hidden by the search
                // keep their own check state.
                foreach (var map in Maps)
                {
                    map.IsSelected = value;
                }
            }
        }

        /// <summary>
        /// Each command is created on first read and then reused, so the view always binds to the
        /// same instance.
        /// </summary>
        public DelegateCommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new DelegateCommand(ExecuteRefreshCommand));

        private async void ExecuteRefreshCommand()
        {
            await RefreshMapsAsync();
        }

        private async Task RefreshMapsAsync()
        {
            // Cleared before the rows are replaced so that a select-all state does not carry over
            // to the new list.
            IsAllItemsSelected = false;
            try
            {
                using (StartWaiting(Resources.Refreshing))
                {
                    if (Collections == null)
                    {
                        // Loaded only while still null; if this call throws one of the caught
                        // errors, Collections stays null and the next navigation tries again.
                        Collections = new ObservableCollection<Collection>(await _collectionService.GetAllCollectionsAsync());
                    }

                    // Maps the server keeps as deleted are not listed.
                    var maps = await _offlineMapsService.GetOffLineMapsAsync();
                    // A map whose CollId matches no loaded collection gets a null CollectionName,
                    // which Search skips when matching.
                    _allMaps = maps.Where(m => !m.Deleted).Select(m => new OfflineMapItemViewModel
                    {
                        Map = m,
                        CollectionName = Collections.FirstOrDefault(c => c.CollID == m.CollId)?.CollName
                    }).ToList();
                    // Rebuilds Maps so the current search text applies to the fresh list.
                    Search();
                }
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException || ex is NetworkNotReadyException)
            {
                // Only connection failures are caught and reported here; other exception types are
                // not handled.
                _loggingService.Error(ex, "OfflineMaps refresh failed");
                _pageDialogService.ShowError(Resources.CannotConnectToWebServicesError);
            }
        }

        /// <summary>
        /// Shows the maps whose name, file name, uploader or collection contains the search text,
        /// ignoring case; an empty text shows all.
        /// </summary>
        protected override void Search()
        {
            // Both sides are upper-cased, so for example 'north' matches a map named 'North Sea';
            // a null SearchString gives null and shows the whole list.
            var search = SearchString?.ToUpper();
            Maps = new ObservableCollection<OfflineMapItemViewModel>(string.IsNullOrEmpty(search)
                ? _allMaps
                : _allMaps.Where(m => new[] { m.Map.MapName, m.Map.OriginalFileName, m.Map.UploadedBy, m.CollectionName }
                    .Any(v => v != null && v.ToUpper().Contains(search))));
        }

        public DelegateCommand UploadMapCommand => _uploadMapCommand ?? (_uploadMapCommand = new DelegateCommand(ExecuteUploadMapCommand));

        /// <summary>
        /// Map file, then the upload options; the file goes to cloud storage first and is then
        /// registered under the cloud name storage gave it.
        /// </summary>
        private async void ExecuteUploadMapCommand()
        {
            BeforeStartProcess();
            var path = _pageDialogService.SelectMapFile();
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // The dialog gets the cached collections; a null view model or a false Result means
            // the user cancelled, and nothing is sent.
            var dialogVm = _pageDialogService.ShowNewMapDialog(Collections);
            if (dialogVm == null || !dialogVm.Result)
            {
                return;
            }

            try
            {
                // The name is checked before any transfer; null as the uuid means no existing map
                // is excluded from the check.
                if (!await IsUniqueNameAsync(dialogVm.MapName, dialogVm.SelectedCollection.CollID, null))
                {
                    ShowError(Resources.OfflineMapNameNotUnique);
                    return;
                }

                var fileSize = new FileInfo(path).Length;
                // Ceiling division by the storage write block size gives the block count: a file
                // of 2.5 blocks gives 3, and an empty file gives 0, raised to 1 by Math.Max.
                var chunks = Math.Max(1, (fileSize + StorageConstants.DefaultWriteBlockSizeBytes - 1) / StorageConstants.DefaultWriteBlockSizeBytes);
                // A fresh source for each upload, so an earlier cancellation does not stop this
                // one.
                _cancellationTokenSource = new CancellationTokenSource();
                using (StartWaiting(string.Format(Resources.uploadingMapFormat, 1, chunks)))
                {
                    var progress = new Progress<StorageProgress>(p =>
                    {
                        // Percent of bytes sent; Math.Max keeps an empty file from dividing by
                        // zero.
                        ProgressValue = p.BytesTransferred * 100.0 / Math.Max(1, fileSize);
                        // The block in progress is bytes sent divided by the block size, plus one,
                        // capped at the total: with 3 blocks, exactly 3 blocks sent would give 4
                        // and shows 3.
                        WaitMessage = string.Format(Resources.uploadingMapFormat,
                            Math.Min(chunks, p.BytesTransferred / StorageConstants.DefaultWriteBlockSizeBytes + 1), chunks);
                    });
                    var cloudFileName = await _offlineMapsService.SendMapToCloud(path, dialogVm.IsPublic, progress, _cancellationTokenSource.Token);
                    // A cancellation that ends the transfer without an exception returns here,
                    // without registering the file or refreshing.
                    if (IsCancelled)
                    {
                        return;
                    }

                    // An empty cloud name means storage gave back no file name, so nothing is
                    // registered; otherwise the map is registered under both the local file name
                    // and the storage name.
                    if (string.IsNullOrEmpty(cloudFileName) ||
                        !await _offlineMapsService.RegisterNewMapWithTheCloud(Path.GetFileName(path), cloudFileName,
                            dialogVm.SelectedCollection.CollID, dialogVm.MapName, fileSize, dialogVm.AttributionName,
                            dialogVm.AttributionNameExtended, dialogVm.AttributionUrl, dialogVm.IsPublic))
                    {
                        _pageDialogService.ShowError(Resources.MapUploadGenericError);
                        return;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled upload ends with no error message and no refresh.
                return;
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException || ex is NetworkNotReadyException ||
                                       ex is IOException || ex is Microsoft.WindowsAzure.Storage.StorageException)
            {
                // Storage and file errors are reported like network ones, with the generic upload
                // message.
                _loggingService.Error(ex, "OfflineMaps upload failed");
                _pageDialogService.ShowError(Resources.MapUploadGenericError);
                return;
            }
            finally
            {
                // Runs on every exit, the early returns inside try included, so the progress bar
                // does not keep the last value.
                ProgressValue = 0;
            }

            // Reached only after the file was stored and registered.
            await RefreshMapsAsync();
        }

        public DelegateCommand RenameMapCommand => _renameMapCommand ?? (_renameMapCommand = new DelegateCommand(ExecuteRenameMapCommand));

        private async void ExecuteRenameMapCommand()
        {
            // Renaming works on exactly one checked row among those shown.
            var selected = Maps.Where(m => m.IsSelected).ToList();
            if (selected.Count != 1)
            {
                ShowError(Resources.OflineMapsAskUserToSelectOneItem);
                return;
            }

            var map = selected.First().Map;
            var newName = _pageDialogService.ShowEditMapNameDialog(map.MapName);
            if (string.IsNullOrEmpty(newName))
            {
                return;
            }

            try
            {
                // The map's own uuid is passed so that keeping the same name, or changing only its
                // case, does not count as a clash.
                if (!await IsUniqueNameAsync(newName, map.CollId, map.MapUuid))
                {
                    ShowError(Resources.OfflineMapNameNotUnique);
                    return;
                }

                using (StartWaiting(Resources.ProcessingPleaseWait))
                {
                    if (!await _offlineMapsService.RenameMap(map, newName))
                    {
                        _pageDialogService.ShowError(Resources.MapUploadGenericError);
                        return;
                    }
                }
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException || ex is NetworkNotReadyException)
            {
                _loggingService.Error(ex, "OfflineMaps rename failed");
                _pageDialogService.ShowError(Resources.ServerTimeoutTryAgain);
                return;
            }

            // Each failure returns above, so the list is reloaded only after a successful rename.
            await RefreshMapsAsync();
        }

        /// <summary>
        /// Asks the server for the current maps: a name may be used once per collection, whatever
        /// its case. The map being renamed does not count against itself.
        /// </summary>
        private async Task<bool> IsUniqueNameAsync(string name, int collectionId, string mapUuid)
        {
            using (StartWaiting(Resources.OfflineMapNameChecking))
            {
                var maps = await _offlineMapsService.GetOffLineMapsAsync();
                // Example: renaming map A to 'Coast' in collection 5 fails if another non-deleted
                // map in collection 5 is named 'COAST', but not if that map is in collection 6, is
                // marked deleted, or is map A itself.
                return maps.None(m => !m.Deleted && m.CollId == collectionId && m.MapUuid != mapUuid &&
                                      string.Equals(m.MapName, name, StringComparison.CurrentCultureIgnoreCase));
            }
        }

        public DelegateCommand DeleteMapCommand => _deleteMapCommand ?? (_deleteMapCommand = new DelegateCommand(ExecuteDeleteMapCommand));

        private async void ExecuteDeleteMapCommand()
        {
            var selected = Maps.Where(m => m.IsSelected).ToList();
            if (selected.None())
            {
                ShowError(Resources.OflineMapsAskUserToSelectItems);
                return;
            }

            if (!_pageDialogService.AsQuestion(Resources.OflineMapsDeleteQuestion, Resources.OflineMapsDeleteTitle))
            {
                return;
            }

            try
            {
                using (StartWaiting())
                {
                    // Deletes one map per server call, in the order shown, and stops at the first
                    // failure; maps deleted before it stay deleted.
                    for (var i = 0; i < selected.Count; i++)
                    {
                        WaitMessage = string.Format(Resources.OflineMapsDeleteFormat, i + 1, selected.Count);
                        if (!await _offlineMapsService.DeleteMap(selected[i].Map.MapUuid))
                        {
                            _pageDialogService.ShowError(Resources.MapUploadGenericError);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is WebServiceException || ex is WebException || ex is NetworkNotReadyException)
            {
                _loggingService.Error(ex, "OfflineMaps delete failed");
                _pageDialogService.ShowError(Resources.ServerTimeoutTryAgain);
            }

            // Runs after success, a failed deletion or a caught error alike, so the list shows
            // what the server now holds.
            await RefreshMapsAsync();
        }

        protected override void CancelProcess()
        {
            base.CancelProcess();
            // Stops a running upload; the null check covers a page where no upload has started
            // yet.
            _cancellationTokenSource?.Cancel();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The list is loaded on the first visit; Refresh reloads it later.
            if (Collections == null)
            {
                // Collections is set only by a refresh, so its being null marks the first visit,
                // or a visit after a first load that failed.
                RefreshCommand.Execute();
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // True lets the region reuse this instance, so the list, search text and check states
            // stay when the page is shown again.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Row of the list: the map as the server sent it, its local collection name and the
        /// check box state.
        /// </summary>
        public class OfflineMapItemViewModel : BindableBase
        {
            private bool _isSelected;

            /// <summary>
            /// Kept whole so the commands can read its MapUuid, CollId and MapName.
            /// </summary>
            public OfflineMap Map { get; set; }

            public string CollectionName { get; set; }

            public bool IsSelected
            {
                get => _isSelected;
                set => SetProperty(ref _isSelected, value);
            }
        }
    }
}
