using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using SolbeTo.Internal;
using SolbeTo.Messages;
using SolbeTo.Properties;
using SolbeTo.Services;

namespace SolbeTo.ViewModels
{
    /// <summary>
    /// The cloud logon (user and PIN code) that the app requires at every start, and the request
    /// of a new PIN code. A remembered login is kept encrypted in the user settings, and only when
    /// the server allows it.
    /// </summary>
    public class LogonDialogViewModel : BaseViewModel
    {
        private readonly ILogonService _logonService;
        private readonly IEventAggregator _eventAggregator;

        private string _user;
        private string _password;
        private bool _rememberMe;
        private bool _newPincodeMode;
        private bool _isValid;
        private string _message;

        public LogonDialogViewModel(ILogonService logonService, IEventAggregator eventAggregator)
        {
            _logonService = logonService;
            _eventAggregator = eventAggregator;

            RememberMe = Settings.Default.LogonRememberMe;
            if (RememberMe)
            {
                User = SecureIt.DecryptString(Settings.Default.LogonToken1);
                Password = SecureIt.DecryptString(Settings.Default.LogonToken2);
            }
        }

        public string User
        {
            get { return _user; }
            set { SetProperty(ref _user, value); }
        }

        /// <summary>
        /// The PIN code.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public bool RememberMe
        {
            get { return _rememberMe; }
            set { SetProperty(ref _rememberMe, value); }
        }

        /// <summary>
        /// True while the view asks for a new PIN code instead of the logon.
        /// </summary>
        public bool NewPincodeMode
        {
            get { return _newPincodeMode; }
            set
            {
                SetProperty(ref _newPincodeMode, value);
                ErrorMessage = string.Empty;
                Message = string.Empty;
            }
        }

        public bool IsValid
        {
            get { return _isValid; }
            set { SetProperty(ref _isValid, value); }
        }

        public bool Cancelled { get; set; }

        /// <summary>
        /// Tells that a new PIN code was sent.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        /// <summary>
        /// A user name and a PIN code of digits only are needed before the server is asked.
        /// </summary>
        public void ValidateLocally()
        {
            ErrorMessage = string.Empty;
            if (string.IsNullOrWhiteSpace(User))
            {
                ErrorMessage = Resources.LogonUserRequired;
            }
            else if (string.IsNullOrEmpty(Password) || !Password.All(char.IsDigit))
            {
                ErrorMessage = Resources.InvalidPincode;
            }

            IsValid = string.IsNullOrEmpty(ErrorMessage);
        }

        /// <summary>
        /// On success the logon service has set the user's initials the app works under, and the
        /// login is remembered or forgotten as chosen.
        /// </summary>
        public async Task<bool> LogonAsync()
        {
            ErrorMessage = string.Empty;
            IsBusy = true;
            try
            {
                if (!await _logonService.Login(User.Trim(), Password, RoamingSettings.Default.DeviceId))
                {
                    ErrorMessage = _logonService.ErrorMessage;
                    return false;
                }
            }
            finally
            {
                IsBusy = false;
            }

            var remember = RememberMe && _logonService.CanRememberMe;
            Settings.Default.LogonRememberMe = remember;
            Settings.Default.LogonToken1 = remember ? User.Trim().EncryptString() : string.Empty;
            Settings.Default.LogonToken2 = remember ? Password.EncryptString() : string.Empty;
            Settings.Default.Save();

            _eventAggregator.GetEvent<LoginSucessEvent>().Publish();
            return true;
        }

        public async Task SendNewPincode()
        {
            ErrorMessage = string.Empty;
            Message = string.Empty;
            if (string.IsNullOrWhiteSpace(User))
            {
                ErrorMessage = Resources.LogonUserRequired;
                return;
            }

            IsBusy = true;
            try
            {
                if (await _logonService.SendNewPincode(User.Trim()))
                {
                    Message = Resources.NewPincodeSent;
                }
                else
                {
                    ErrorMessage = _logonService.ErrorMessage;
                }
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
