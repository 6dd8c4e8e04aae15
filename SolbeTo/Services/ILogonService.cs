/*
 * Declares PIN logon for a user and device, sending or changing a PIN, a remember-me flag and the
 * last error text.
 */
using System.Threading.Tasks;

namespace SolbeTo.Services
{
    public interface ILogonService
    {
        bool CanRememberMe { get; set; }
        Task<bool> Login(string userId, string pinCode, string deviceId);
        string ErrorMessage { get; }
        Task<bool> SendNewPincode(string user);
        Task<bool> ChangePincode(string oldPincode, string newPincode);
    }
}
