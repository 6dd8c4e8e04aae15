/*
 * Declares user lookups: all personnel, one user by personnel init, a customer's handheld users,
 * permission and role checks, and mapping a logon init to a personnel init.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaZo.DataLayer.Model;
using LorreLio.AppServer.ServiceModel.DataLayer;

namespace SolbeTo.Services
{
    public interface IUsersService
    {
        Task<List<Personnel>> GetAllUsersAsync();
        Task<Personnel> GetUserByPerInitAsync(string persInit);
        List<CustomerUser> GetHandheldUserList(int customerId);
        bool IsUserAllowed();
        bool IsUserAllowedDataImport(string logonInit, int collectionId);
        bool IsUserAdmin();
        bool HasAccountsRole();
        string GetPersInitFromLogonInit(string user);
    }
}
