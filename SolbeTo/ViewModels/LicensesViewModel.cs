/*
 * Shows the institution's license activations as a selectable, sortable list, filtered by active
 * or deactivated status. It also offers commands to refresh, deactivate devices, request more
 * licenses, edit a device's asset name or notes, and show a temporary activation code. Every
 * command first checks HasAccess and then calls the license or activation service inside a waiting
 * scope from StartWaiting. Every command that changes server data then runs RefreshCommand, which
 * rebuilds Items and AvailableLicenses from the server reply. Changing LicenceStatusFilter or a
 * first navigation also triggers that refresh.
 */
using SolbeTo.Internal;
using SolbeTo.Messages;
using SolbeTo.Properties;
using SolbeTo.Services;
using LorreLio.AppServer.ServiceModel.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;

namespace SolbeTo.ViewModels
{
    /// <summary>
    /// Prism region navigation calls the INavigationAware members below. Because IsNavigationTarget
    /// returns true, one instance and its loaded list can be reused across navigations.
    /// </summary>
    public class LicensesViewModel : BaseViewModel, INavigationAware
    {
        private readonly ILicenseService _licenseService;
        private readonly IGlobalsService _globalsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IPageDialogService _pageDialogService;
        private readonly IActivationService _activationService;
        private readonly IUsersService _usersService;
        /// <summary>
        /// Items is always replaced with a new list rather than changed in place, so SetProperty
        /// raises a change notification on every refresh and sort.
        /// </summary>
        private List<LicenseItemViewModel> _items;
        private List<StatusViewModel> _status;
        private StatusViewModel _licenceStatusFilter;
        private string _availableLicenses;
        private bool _isActiveSelected;
        private bool _isAllItemsSelected;
        private DelegateCommand _refreshCommand;
        private DelegateCommand _deactivateCommand;
        private DelegateCommand _activateCommand;
        private DelegateCommand _requestNewLicense;
        private DelegateCommand _editAssetNameCommand;
        private DelegateCommand _editNotesCommand;

        public LicensesViewModel(ILicenseService licenseService, IGlobalsService globalsService,
            IEventAggregator eventAggregator, IPageDialogService pageDialogService,
            IActivationService activationService, IUsersService usersService)
        {
            // The services must be assigned before LicenceStatusFilter is set below, because that
            // setter already runs the refresh, which uses them.
            _licenseService = licenseService;
            _globalsService = globalsService;
            _eventAggregator = eventAggregator;
            _pageDialogService = pageDialogService;
            _activationService = activationService;
            _usersService = usersService;

            // The Status values are the filter keys: 1 loads active activations and 0 loads
            // deactivated ones.
            Status = new List<StatusViewModel>
            {
                new StatusViewModel
                {
                    Status = 1,
                    Name = Resources.Active
                },
                new StatusViewModel
                {
                    Status = 0,
                    Name = Resources.Deactivated
                }
            };
            // Assigning through the property, not the field, runs the setter, so constructing the
            // view model already starts a first refresh for active licenses.
            LicenceStatusFilter = Status.First();

            // The disposable returned by StartWaiting is discarded here. StopWaitingEvent is the
            // matching end, as ExecuteActivateCommand uses the pair.
            _eventAggregator.GetEvent<StartWaitingEvent>().Subscribe(m => StartWaiting(m));
            _eventAggregator.GetEvent<StopWaitingEvent>().Subscribe(StopWaiting);
        }

        /// <summary>
        /// SortItems records these values after each sort. Until then, SortColumn is null and the
        /// direction defaults to Descending.
        /// </summary>
        public ListSortDirection? SortDirection { get; set; } = ListSortDirection.Descending;
        public string SortColumn { get; set; }

        public List<LicenseItemViewModel> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public List<StatusViewModel> Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public StatusViewModel LicenceStatusFilter
        {
            get => _licenceStatusFilter;
            set
            {
                // The field is set before the refresh runs so the request reads the new filter
                // value.
                SetProperty(ref _licenceStatusFilter, value);
                if (RefreshCommand.CanExecute())
                {
                    RefreshCommand.Execute();
                }
                // Because the refresh is async void, Execute returns at its first await, so this
                // flag changes while the load is still pending. For example, choosing the Status 0
                // entry sets it to false.
                IsActiveSelected = value.Status != 0;
            }
        }

        public string AvailableLicenses
        {
            get => _availableLicenses;
            set => SetProperty(ref _availableLicenses, value);
        }
        
        public bool IsActiveSelected
        {
            get => _isActiveSelected;
            set => SetProperty(ref _isActiveSelected, value);
        }
        
        public bool IsAllItemsSelected
        {
            get => _isAllItemsSelected;
            set
            {
                // The value is pushed to every current row. The refresh sets it to false so the
                // old rows are cleared before Items is replaced.
                SetProperty(ref _isAllItemsSelected, value);
                // Items is still null before the first successful load, so there are no rows to
                // update.
                if (Items == null) return;
                foreach (var item in Items)
                {
                    item.IsSelected = value;
                }
            }
        }

        /// <summary>
        /// The command is created on first use and cached, so every caller and binding shares one
        /// instance.
        /// </summary>
        public DelegateCommand RefreshCommand => _refreshCommand ?? 
                                                 (_refreshCommand = new DelegateCommand(ExecuteRefreshCommand));

        /// <summary>
        /// Loads the activations for the chosen filter and builds the display rows. A WebException
        /// is shown as a timeout message, and other exceptions are not caught here.
        /// </summary>
        private async void ExecuteRefreshCommand()
        {
            if (!HasAccess()) return;

            IsAllItemsSelected = false;
            try
            {
                using (StartWaiting(Resources.LoadingPleaseWait))
                {
                    var result = await _licenseService.GetListOfLicensesAsync(
                        _globalsService.InstitutionGuid.ToString(),
                        _globalsService.WebServer.AbsoluteUri, RoamingSettings.Default.ApiKey,
                        LicenceStatusFilter.Status == 1);
                    // With no license in the reply, Items and AvailableLicenses keep their
                    // previous values, and the using block still ends the waiting scope.
                    if (result.License == null)
                    {
                        return;
                    }

                    // Example: with LicenseCount 10 and 3 active activations, the second format
                    // gets 10 and 3. With none active, the first format gets only 10.
                    if (result.Activations.Count(a => a.IsActive) == 0)
                    {
                        AvailableLicenses =
                            string.Format(Resources.LicensesNoLicensesFormat, result.License.LicenseCount);
                    }
                    else
                    {
                        AvailableLicenses = string.Format(Resources.LicensesNoLicensesFormat2,
                            result.License.LicenseCount,
                            result.Activations.Count(a => a.IsActive));
                    }

                    var items = new List<LicenseItemViewModel>();
                    foreach (var a in result.Activations)
                    {
                        // Dates are converted to local time and stored as short date strings, so
                        // sorting by ActiveFrom compares these strings, not dates.
                        var item = new LicenseItemViewModel
                                   {
                                       ActivatedBy = a.ActivatedBy,
                                       ActiveFrom = a.ActiveFromUtc.ToLocalTime().ToShortDateString(),
                                       DeviceInfo = a.DeviceInfo,
                                       DeviceId = a.DeviceId, AssetName = a.AssetName, Notes = a.Notes,
                                       Status = a.IsActive ? Resources.Active : Resources.Deactivated
                                   };
                        // ActiveTo stays null for activations without an end date.
                        if (a.ActiveToUtc != null)
                        {
                            item.ActiveTo = a.ActiveToUtc.Value.ToLocalTime().ToShortDateString();
                        }

                        items.Add(item);
                    }

                    Items = items;
                    // The event is published only after Items has been replaced, so subscribers
                    // see the new list.
                    _eventAggregator.GetEvent<LicenseListChangedEvent>().Publish();
                }
            }
            catch (WebException)
            {
                _pageDialogService.ShowError(Resources.ServerTimeoutTryAgain);
            }
        }

        /// <summary>
        /// Reorders Items by the named column and returns the direction actually applied, which the
        /// caller can pass back on the next toggle. With toggling, null becomes Ascending,
        /// Ascending becomes Descending and Descending becomes Ascending. For example, passing
        /// Descending with toggleDirection true sorts A to Z.
        /// </summary>
        public ListSortDirection? SortItems(string sortMemberPath, ListSortDirection? sortDirection, bool toggleDirection)
        {
            var items = Items;
            if (toggleDirection)
            {
                sortDirection = sortDirection.HasValue 
                    ? sortDirection.GetValueOrDefault() == ListSortDirection.Ascending 
                        ? ListSortDirection.Descending 
                        : ListSortDirection.Ascending 
                    : ListSortDirection.Ascending;
            }
            // Any column name not listed here leaves the order unchanged, but the name and
            // direction are still recorded below.
            switch (sortMemberPath)
            {
                case nameof(LicenseItemViewModel.ActivatedBy):
                    {
                        // Only an explicit Ascending sorts A to Z. A null direction without
                        // toggling falls through to descending order.
                        Items = sortDirection.GetValueOrDefault() == ListSortDirection.Ascending && sortDirection.HasValue
                            ? items.OrderBy(c => c.ActivatedBy).ToList()
                            : items.OrderByDescending(c => c.ActivatedBy).ToList();
                        break;
                    }
                case nameof(LicenseItemViewModel.ActiveFrom):
                    {
                        Items = sortDirection.GetValueOrDefault() == ListSortDirection.Ascending && sortDirection.HasValue
                            ? items.OrderBy(c => c.ActiveFrom).ToList()
                            : items.OrderByDescending(c => c.ActiveFrom).ToList();
                        break;
                    }
                case nameof(LicenseItemViewModel.DeviceInfo):
                    {
                        Items = sortDirection.GetValueOrDefault() == ListSortDirection.Ascending && sortDirection.HasValue
                            ? items.OrderBy(c => c.DeviceInfo).ToList()
                            : items.OrderByDescending(c => c.DeviceInfo).ToList();
                        break;
                    }
                case nameof(LicenseItemViewModel.DeviceId):
                    {
                        Items = sortDirection.GetValueOrDefault() == ListSortDirection.Ascending && sortDirection.HasValue
                            ? items.OrderBy(c => c.DeviceId).ToList()
                            : items.OrderByDescending(c => c.DeviceId).ToList();
                        break;
                    }
                case nameof(LicenseItemViewModel.AssetName):
                    {
                        Items = sortDirection.GetValueOrDefault() == ListSortDirection.Ascending && sortDirection.HasValue
                            ? items.OrderBy(c => c.AssetName).ToList()
                            : items.OrderByDescending(c => c.AssetName).ToList();
                        break;
                    }
                case nameof(LicenseItemViewModel.Notes):
                    {
                        Items = sortDirection.GetValueOrDefault() == ListSortDirection.Ascending && sortDirection.HasValue
                            ? items.OrderBy(c => c.Notes).ToList()
                            : items.OrderByDescending(c => c.Notes).ToList();
                        break;
                    }
            }
            SortColumn = sortMemberPath;
            SortDirection = sortDirection;
            return sortDirection;
        }

        public DelegateCommand DeactivateCommand => _deactivateCommand ?? 
                                                    (_deactivateCommand = new DelegateCommand(ExecuteDeactivateCommand));

        /// <summary>
        /// Sends the device IDs of all selected rows in one request, then reloads the list to show
        /// their new status.
        /// </summary>
        private async void ExecuteDeactivateCommand()
        {
            if (!HasAccess()) return;

            var selectedItems = Items.Where(i => i.IsSelected).ToList();
            // An empty selection shows an error and makes no server call.
            if (selectedItems.None())
            {
                ShowError(Resources.SelectAtLeastOneItemErrorMessage);
                return;
            }

            try
            {
                using (StartWaiting(Resources.ProcessingPleaseWait))
                {
                    await _licenseService.DeactivateDevicesAsync(_globalsService.InstitutionGuid.ToString(), _globalsService.PersInit,
                        selectedItems.Select(d => d.DeviceId), _globalsService.WebServer.AbsoluteUri, RoamingSettings.Default.ApiKey);
                    // The refresh starts its own waiting scope before this one is disposed,
                    // because Execute returns at the refresh's first await.
                    RefreshCommand.Execute();
                }
            }
            catch (WebException)
            {
                _pageDialogService.ShowError(Resources.ServerTimeoutTryAgain);
            }
        }

        public DelegateCommand ActivateCommand => _activateCommand ?? 
                                                  (_activateCommand = new DelegateCommand(ExecuteActivateCommand));

        /// <summary>
        /// Uses the waiting events instead of a using scope. The constructor's subscriptions route
        /// the empty-string message into StartWaiting and the stop event into StopWaiting.
        /// </summary>
        private async void ExecuteActivateCommand()
        {
            if (!HasAccess()) return;
            _eventAggregator.GetEvent<StartWaitingEvent>().Publish(string.Empty);
            var code = await _activationService.GetTemporaryCode(_globalsService.PersInit);
            _pageDialogService.ShowActivation(code);
            _eventAggregator.GetEvent<StopWaitingEvent>().Publish();
        }

        /// <summary>
        /// AvailableLicenses is set only after a load that returned a license, so a reload happens
        /// only until one such load has succeeded. Later visits keep the existing list.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            if (!string.IsNullOrEmpty(AvailableLicenses))
            {
                return;
            }
            RefreshCommand.Execute();
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public DelegateCommand RequestNewLicense => _requestNewLicense ?? 
                                                    (_requestNewLicense = new DelegateCommand(ExecuteRequestNewLicenseAsync));

        /// <summary>
        /// Shows the request dialog while the waiting scope is open. A return of 0 sends nothing,
        /// and the service's boolean result chooses between the success message and the error.
        /// </summary>
        private async void ExecuteRequestNewLicenseAsync()
        {
            if (!HasAccess()) return;
            using (StartWaiting(Resources.LicenceRequesting))
            {
                var noOfLicences = _pageDialogService.ShowLicenceRequest();
                if (noOfLicences != 0)
                {
                    if (await _licenseService.RequestLicense(noOfLicences, _globalsService.CustomerId,
                        _globalsService.PersInit, _globalsService.WebServer.AbsoluteUri, RoamingSettings.Default.ApiKey))
                    {
                        _pageDialogService.Show(Resources.LicenceRequestSuccessMessage, Resources.LicenceRequestSuccessTitle);
                    }
                    else ShowError(Resources.LicenceRequestError);
                }
            }
        }

        public DelegateCommand EditAssetNameCommand => _editAssetNameCommand ?? 
                                                    (_editAssetNameCommand = new DelegateCommand(ExecuteEditAssetNameCommand));

        /// <summary>
        /// Requires exactly one selected row. Ordering that single row by DeviceId and taking First
        /// simply yields it.
        /// </summary>
        private async void ExecuteEditAssetNameCommand()
        {
            if (!HasAccess()) return;

            var selectedItems = Items.Where(i => i.IsSelected).ToList();
            if (selectedItems.None())
            {
                ShowError(Resources.SelectOneItemErrorMessage);
                return;
            }

            if (selectedItems.Count > 1)
            {
                ShowError(Resources.SelectOnlyOneItemErrorMessage);
                return;
            }

            var currentAssetName = selectedItems.OrderBy(d => d.DeviceId).Select(d => d.AssetName).First();
            var assetName = _pageDialogService.ShowEditAssetNameDialog(currentAssetName);
            // A null result from the dialog cancels the edit. Any string, including an empty one,
            // is saved.
            if (assetName == null) return;
            try
            {
                using (StartWaiting(Resources.ProcessingPleaseWait))
                {
                    // The single device ID is still passed as a sequence, matching the service
                    // signature.
                    await _licenseService.SaveAssetName(_globalsService.InstitutionGuid.ToString(),
                        selectedItems.OrderBy(d => d.DeviceId).Select(d => d.DeviceId), assetName,
                        _globalsService.WebServer.AbsoluteUri, RoamingSettings.Default.ApiKey);
                    RefreshCommand.Execute();
                }
            }
            catch (WebException)
            {
                _pageDialogService.ShowError(Resources.ServerTimeoutTryAgain);
            }
        }

        public DelegateCommand EditNotesCommand => _editNotesCommand ?? 
                                                   (_editNotesCommand = new DelegateCommand(ExecuteEditNotesCommand));

        /// <summary>
        /// Follows the same one-row rule, cancel-on-null and save-then-refresh steps as the
        /// asset-name edit, but for the notes text.
        /// </summary>
        private async void ExecuteEditNotesCommand()
        {
            if (!HasAccess()) return;

            var selectedItems = Items.Where(i => i.IsSelected).ToList();
            if (selectedItems.None())
            {
                ShowError(Resources.SelectOneItemErrorMessage);
                return;
            }

            if (selectedItems.Count > 1)
            {
                ShowError(Resources.SelectOnlyOneItemErrorMessage);
                return;
            }

            var currentNote = selectedItems.OrderBy(d => d.DeviceId).Select(d => d.Notes).First();
            var note = _pageDialogService.ShowEditLicenseNotesDialog(currentNote);
            if (note == null) return;
            try
            {
                using (StartWaiting(Resources.ProcessingPleaseWait))
                {
                    await _licenseService.SaveNote(_globalsService.InstitutionGuid.ToString(),
                        selectedItems.OrderBy(d => d.DeviceId).Select(d => d.DeviceId), note,
                        _globalsService.WebServer.AbsoluteUri, RoamingSettings.Default.ApiKey);
                    RefreshCommand.Execute();
                }
            }
            catch (WebException)
            {
                _pageDialogService.ShowError(Resources.ServerTimeoutTryAgain);
            }
        }

        /// <summary>
        /// Access is granted to administrators or to users with write rights on the App Manager.
        /// Callers return without any message when this is false.
        /// </summary>
        private bool HasAccess()
        {
            return _usersService.IsUserAllowed();
        }

        /// <summary>
        /// Holds display strings for one activation row. Only IsSelected raises change
        /// notifications, so the other values are set once when the refresh builds the row.
        /// </summary>
        public class LicenseItemViewModel : BindableBase
        {
            public string DeviceId { get; set; }
            public string AssetName { get; set; }
            public string Notes { get; set; }
            public string DeviceInfo { get; set; }
            public string Status { get; set; }
            public string ActiveFrom { get; set; }
            public string ActiveTo { get; set; }
            public string ActivatedBy { get; set; }

            private bool _isSelected;
            public bool IsSelected
            {
                get => _isSelected;
                set => SetProperty(ref _isSelected, value);
            }
        }

        /// <summary>
        /// One entry of the status filter list. ToString ignores Name and maps Status 0 to
        /// Deactivated and any other value to Active.
        /// </summary>
        public class StatusViewModel
        {
            public int Status { get; set; }
            public string Name { get; set; }

            public override string ToString()
            {
                return Status == 0 ? Resources.Deactivated : Resources.Active;
            }
        }
    }
}
