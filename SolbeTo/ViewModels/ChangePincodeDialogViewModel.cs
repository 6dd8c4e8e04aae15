/*
 * Checks and submits a pincode change entered in a dialog, reporting the outcome through
 * ErrorMessage and a Boolean result. ChangePincode clears the old error and validates the three
 * bound fields. It then awaits the logon service and, on success, shows a confirmation through the
 * page dialog service.
 */
using SolbeTo.Properties;
using Prism.Commands;

using System;
using System.Threading.Tasks;
using SolbeTo.Services;

namespace SolbeTo.ViewModels
{
    public class ChangePincodeDialogViewModel : BaseViewModel
    {
        private readonly ILogonService _logonService;
        private readonly IPageDialogService _pageDialogService;

        public ChangePincodeDialogViewModel(ILogonService logonService, IPageDialogService pageDialogService)
        {
            _logonService = logonService;
            _pageDialogService = pageDialogService;
        }

        private string _currentPincode;
        private string _newPinCode;
        private string _repeatPinCode;
        private bool _isValid;

        public string CurrentPincode
        {
            get { return _currentPincode; }
            set { SetProperty(ref _currentPincode, value); }
        }

        public string NewPinCode
        {
            get { return _newPinCode; }
            set { SetProperty(ref _newPinCode, value); }
        }

        public string RepeatPinCode
        {
            get { return _repeatPinCode; }
            set { SetProperty(ref _repeatPinCode, value); }
        }

        public bool IsValid
        {
            get { return _isValid; }
            set { SetProperty(ref _isValid, value); }
        }

        public async Task<bool> ChangePincode()
        {
            // Cleared first so an error from an earlier attempt does not remain after this attempt
            // succeeds.
            ErrorMessage = string.Empty;

            if (string.IsNullOrEmpty(CurrentPincode))
            {
                ErrorMessage = Resources.InvalidPincode;
                IsValid = false;
                return false;
            }
            // This test runs before the blank test, so two nulls or two empty strings match here
            // and are caught by the next check. Null and empty are different strings, so one null
            // and one empty field gives the mismatch message.
            if (NewPinCode != RepeatPinCode)
            {
                ErrorMessage = Resources.PincodesDontMatch;
                IsValid = false;
                return false;
            }
            if (string.IsNullOrEmpty(NewPinCode) || string.IsNullOrEmpty(RepeatPinCode))
            {
                ErrorMessage = Resources.PincodesCannotBeBlank;
                IsValid = false;
                return false;
            }
            // A service failure sets the error but leaves IsValid as it was.
            if (!await _logonService.ChangePincode(CurrentPincode, NewPinCode))
            {
                ErrorMessage = Resources.ChangePinCodeError;
                return false;
            }
            _pageDialogService.Show(Resources.PincodeChangeSuccess, Resources.PincodeChangeSuccessTitle);

            return true;
        }
    }
}
