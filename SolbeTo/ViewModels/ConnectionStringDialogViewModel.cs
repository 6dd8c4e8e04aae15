using System;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace SolbeTo.ViewModels
{
    /// <summary>
    /// The Iris database connection of the connection string dialogs. The view sets the four type
    /// flags from its list; the string is built from the fields of the chosen type.
    /// </summary>
    public class ConnectionStringDialogViewModel : BaseViewModel
    {
        private bool _sqlAzureType;
        private bool _sqlServer = true;
        private bool _useIntegratedSecurity;
        private bool _useCustomConnectionString;
        private string _server;
        private string _database;
        private string _userId;
        private string _password;
        private string _customConnectionString;

        public bool Cancelled { get; set; }

        public bool SqlAzureType
        {
            get { return _sqlAzureType; }
            set { SetProperty(ref _sqlAzureType, value); }
        }

        public bool SqlServer
        {
            get { return _sqlServer; }
            set { SetProperty(ref _sqlServer, value); }
        }

        public bool UseIntegratedSecurity
        {
            get { return _useIntegratedSecurity; }
            set { SetProperty(ref _useIntegratedSecurity, value); }
        }

        public bool UseCustomConnectionString
        {
            get { return _useCustomConnectionString; }
            set { SetProperty(ref _useCustomConnectionString, value); }
        }

        public string Server
        {
            get { return _server; }
            set { SetProperty(ref _server, value); }
        }

        public string Database
        {
            get { return _database; }
            set { SetProperty(ref _database, value); }
        }

        public string UserId
        {
            get { return _userId; }
            set { SetProperty(ref _userId, value); }
        }

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public string CustomConnectionString
        {
            get { return _customConnectionString; }
            set { SetProperty(ref _customConnectionString, value); }
        }

        /// <summary>
        /// A custom string is taken as typed; the others are made from server, database and the SQL
        /// login, or the Windows login with integrated security. Azure adds an encrypted connection.
        /// </summary>
        public string BuildConnectionString()
        {
            if (UseCustomConnectionString)
            {
                return new SqlConnectionStringBuilder(CustomConnectionString ?? string.Empty).ConnectionString;
            }

            var builder = new SqlConnectionStringBuilder
            {
                DataSource = Server ?? string.Empty,
                InitialCatalog = Database ?? string.Empty
            };
            if (UseIntegratedSecurity)
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = UserId ?? string.Empty;
                builder.Password = Password ?? string.Empty;
            }

            if (SqlAzureType)
            {
                builder.Encrypt = true;
                builder.TrustServerCertificate = false;
            }

            return builder.ConnectionString;
        }

        /// <summary>
        /// The string is stored only after a connection with it has opened; otherwise ErrorMessage
        /// tells why and false is returned.
        /// </summary>
        public async Task<bool> Save()
        {
            ErrorMessage = string.Empty;
            IsBusy = true;
            try
            {
                var connectionString = BuildConnectionString();
                using (var connection = new SqlConnection(connectionString))
                {
                    await connection.OpenAsync();
                }

                RoamingSettings.Default.ConnectionString = connectionString;
                RoamingSettings.Default.Save();
                return true;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
