/*
 * Declares shared application state: the SQL connection, institution, customer, web server, user,
 * device and database version values, along with initialisation and licence handling. Both licence
 * methods take an ILicenseService and return a LicenseState.
 */
using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using LorreLio.AppServer.ServiceModel.DataLayer;

namespace SolbeTo.Services
{
    public interface IGlobalsService
    {
        void InitializeWebServer();
        SqlConnection DatabaseConnection { get; }
        Guid InstitutionGuid { get; }
        string InstitutionName { get; }
        int CustomerId { get; set; }
        Uri WebServer { get; set; }
        string PersInit { get; set; }
        string GetDbServerIdentity();
        int LastSelectedCollectionId { get; set; }
        string DeviceId { get; set; }
        string IrisDbVersion { get; set; }
        Task Initialize();
        Task<LicenseState> RestoreLicense(ILicenseService licenseService);
        Task<LicenseState> CheckLicenseAndSaveLocally(ILicenseService licenseService);
    }
}
