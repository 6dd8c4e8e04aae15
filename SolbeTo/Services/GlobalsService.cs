/*
 * Holds application-wide connection and identity state. Initialize opens the SQL Server
 * connection, registers OrmLite against it, reads the database version and the single institution
 * row, then resolves the web server address from a router. The license methods call the license
 * service with that institution GUID and web server, and store any returned API key in
 * RoamingSettings. InstitutionGuid and WebServer live in static fields, so every instance shares
 * them. Call Initialize before the other members, since they read DatabaseConnection,
 * InstitutionGuid or WebServer.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using SolbeTo.Internal;
using LorreLio.AppServer.ServiceModel.DataLayer;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.BusinessLayer.Post.Pocos;
using LorreLio.BusinessLayer.Services;
using ServiceStack.OrmLite;

namespace SolbeTo.Services
{
    public class GlobalsService : IGlobalsService
    {
        private readonly ILoggingService _loggingService;

        public static string UserName { get; set; }

        public static string Password { get; set; }

        /// <summary>
        /// The Iris desktop's sign-on rules that the inbox synchronisation works with.
        /// </summary>
        public static Corema.Data.Rules.UserCredDataSetRules CredRules { get; set; } = new Corema.Data.Rules.UserCredDataSetRules();

        public GlobalsService(ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }

        public SqlConnection DatabaseConnection { get; private set; }

        /// <summary>
        /// Static backing field, so all GlobalsService instances read and write the same GUID,
        /// including the one InstitutionService receives in Initialize.
        /// </summary>
        private static Guid _institutionGuid;
        public Guid InstitutionGuid
        {
            get => _institutionGuid;
            set => _institutionGuid = value;
        }

        public string InstitutionName { get; private set; }

        public int CustomerId { get; set; }

        /// <summary>
        /// Static backing field shared by all instances; it stays null until InitializeWebServer
        /// assigns it, and members that read WebServer.AbsoluteUri throw NullReferenceException
        /// before that.
        /// </summary>
        private static Uri _webServer;

        public Uri WebServer
        {
            get => _webServer;
            set => _webServer = value;
        }

        public string PersInit { get; set; }

        public string DeviceId { get; set; }

        public string IrisDbVersion { get; set; }

        public bool CanSendToImportDataDirect { get; set; }

        public async Task Initialize()
        {
            _loggingService.Info("gs:Initialize");

            try
            {
                // The connection must be open before RegisterServiceStack and the institution
                // lookup, because both query through it.
                DatabaseConnection = new SqlConnection(ServerConnectionStringService.Get());
                DatabaseConnection.Open();

                RegisterServiceStack(DatabaseConnection,
                    ServerConnectionStringService.Get());

                IrisDbVersion = GetIrisDbVersion(DatabaseConnection);
                
                _loggingService.Info("gs:get inst uuid");
                var inst = await new InstitutionService(this).GetInstitutionAsync();
                // new Guid(string) throws FormatException if InstUuid is not a valid GUID; the
                // general catch below wraps that as NetworkNotReadyException.
                InstitutionGuid = new Guid(inst.InstUuid);
                InstitutionName = inst.Instname;

                DeviceId = RoamingSettings.Default.DeviceId;
            }
            catch (SqlException oex)
            {
                // SQL errors are rethrown unchanged so callers can tell them apart; every other
                // failure is wrapped below with the cannot-connect message.
                _loggingService.Error(oex, "gs:Initialize failed 3");
                throw;
            }
            catch (Exception ex)
            {
                _loggingService.Error(ex, "gs:Initialize failed 1");
                throw new NetworkNotReadyException(Properties.Resources.CannotConnectToDatabaseMessage, ex);
            }

            // Runs only after InstitutionGuid is set, because the router URL is built from it.
            try
            {
                InitializeWebServer();
            }
            catch (HttpRequestException hex)
            {
                _loggingService.Error(hex, "gs:Initialize failed 2");
                throw new NetworkNotReadyException(Properties.Resources.CouldNotContactRouterException, hex);
            }
        }

        private static string GetIrisDbVersion(SqlConnection db)
        {
            // Loads every SysConfig row and filters in memory; returns null when no row has key
            // DBVER.
            var dbCfg = db.Select<SysConfig>().FirstOrDefault(s => s.SysKey == "DBVER");
            return dbCfg?.SysValue;
        }

        public string GetDbServerIdentity()
        {
            _loggingService.Info("gs:GetDbServerIdentity");

            var cmd = new SqlCommand
            {
                CommandType = System.Data.CommandType.Text,
                Connection = DatabaseConnection
            };

            try
            {
                // Yields "server:database", e.g. "SRV1:Iris" for server SRV1 and database Iris;
                // any failure is logged and becomes an empty string instead of an exception.
                cmd.CommandText = "SELECT @@SERVERNAME + ':' + DB_NAME()";
                return cmd.ExecuteScalar().ToString();
            }
            catch (Exception ex)
            {
                _loggingService.Error(ex, "gs:GetDbServerIdentity failed");
                return string.Empty;
            }
        }

        public int LastSelectedCollectionId { get; set; }

        public async Task<LicenseState> CheckLicenseAndSaveLocally(ILicenseService licenseService)
        {
            _loggingService.Info("gs:CheckLicenseAndSaveLocally");

            try
            {
                var fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                // Sends the institution GUID, the resolved web server, this assembly's file
                // version and the stored device id.
                var cred = await licenseService.GetCredentials(InstitutionGuid.ToString(), WebServer.AbsoluteUri, fvi.FileVersion, RoamingSettings.Default.DeviceId).ConfigureAwait(true);
                // A null or empty API key means no active license for this device, so the method
                // falls through to Unknown and leaves settings untouched. Only
                // HttpRequestException is translated; other exceptions propagate.
                if (!string.IsNullOrEmpty(cred.ApiKey))
                {
                    SaveSettings(cred);
                    return LicenseState.Active;
                }
            }
            catch (HttpRequestException hex)
            {
                _loggingService.Error(hex, "gs:CheckLicenseAndSaveLocally");
                throw new NetworkNotReadyException(Properties.Resources.CannotConnectToWebServicesError, hex);
            }

            return LicenseState.Unknown;
        }

        public async Task<LicenseState> RestoreLicense(ILicenseService licenseService)
        {
            _loggingService.Info("gs:RestoreLicense");

            try
            {
                var fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

                //First check if the instId is in the license for this particular device
                var cred = await licenseService.GetCredentials(InstitutionGuid.ToString(), WebServer.AbsoluteUri,
                    fvi.FileVersion, RoamingSettings.Default.DeviceId).ConfigureAwait(true);
                if (!string.IsNullOrEmpty(cred.ApiKey))
                {
                    SaveSettings(cred);
                    return LicenseState.Active;
                }

                //This is a new device but we are reusing the instId, lets bind them...
                var resp = await licenseService.ActivateSync(InstitutionGuid.ToString(), WebServer.AbsoluteUri)
                    .ConfigureAwait(true);
                // Reached only when the device has no key yet; resp.LicenceState is returned
                // whether or not CustomerId is positive, and zero or negative ids leave settings
                // unchanged.
                if (resp.CustomerId > 0)
                {
                    CustomerId = resp.CustomerId;

                    //save empty settings
                    SaveSettings(cred);
                }

                return resp.LicenceState;
            }
            catch (HttpRequestException hex)
            {
                _loggingService.Error(hex, "gs:RestoreLicense");
                throw new NetworkNotReadyException(Properties.Resources.CannotConnectToWebServicesError, hex);
            }
        }

        public void InitializeWebServer()
        {
            _loggingService.Info("gs:InitializeWebServer");
            try
            {
                var url = System.Configuration.ConfigurationManager.AppSettings["Router"] + InstitutionGuid;

                var request = WebRequest.Create(url);
                ServicesProcedures.SetupProxy(request);
                var response = request.GetResponse();

                //find redirect webserver
                var streamData = response.GetResponseStream();
                if (streamData != null)
                {
                    var responseFromServer = new StreamReader(streamData).ReadToEnd();
                    var svrData = responseFromServer.Split(',');
                    WebServer = new Uri(svrData[0]);

                    // The development override applies only when the router returned a response
                    // stream; the fallback path below does not consult it.
                    if (System.Configuration.ConfigurationManager.AppSettings["UseDevWebServices"] == "1")
                    {
                        WebServer = new Uri(System.Configuration.ConfigurationManager.AppSettings["DevWebServices"]);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including network errors or a malformed first value, is logged and
                // replaced by a fixed default address, so this method does not throw to its
                // callers.
                _loggingService.Error(ex, "InitializeWebServer");
                WebServer = new Uri("https://appserver.example/");
            }
        }
        
        private static void SaveSettings(HasSyncLicenceResponseV3 cred)
        {
            RoamingSettings.Default.ApiKey = cred.ApiKey;
            RoamingSettings.Default.CustomerId = cred.CustomerId;
            RoamingSettings.Default.CanPublishPublicData = cred.CanPublishPublicData;

            // Errors from Save are swallowed; the in-memory settings still hold the new values for
            // the rest of the session.
            try
            {
                RoamingSettings.Default.Save();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets global OrmLite state: the extended SQL Server provider instance, the default
        /// dialect, and a factory with named connections "SERVER" on SQL Server and "LOCAL" on
        /// SQLite. Repositories built with "SERVER", and code calling
        /// SqlServerOrmLiteDialectProviderEx.Instance, depend on this having run.
        /// </summary>
        public static void RegisterServiceStack(IDbConnection conn, string connString)
        {
            SqlServerOrmLiteDialectProviderEx.Instance = new SqlServerOrmLiteDialectProviderEx(conn, connString);

            // Register OrmLite
            OrmLiteConfig.DialectProvider = ServiceStack.OrmLite.SqlServer.SqlServerOrmLiteDialectProvider.Instance;

            var factory = new OrmLiteConnectionFactory();
            factory.RegisterConnection("SERVER", string.Empty, SqlServerOrmLiteDialectProviderEx.Instance);
            factory.RegisterConnection("LOCAL", string.Empty, SqliteOrmLiteDialectProviderEx.Instance);
            LorreLio.Repositories.ConnectionFactory.RegisterFactory(factory);
        }
    }
}
