/*
 * Declares dataset work: building a SQLite dataset for a collection; listing, uploading, deleting
 * and cleaning up cloud datasets; sending users; reading database versions; and saving notes and
 * groups. LastErrorMessage sits beside the methods as a settable property rather than in their
 * return values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage.Core.Util;
using TellaZo.DataLayer.Model;
using TellaZo.DataLayer2.Model;
using System.Threading;
using SolbeTo.ViewModels;
using TellaZo.DataLayer;
using LorreLio.AppServer.ServiceModel.DataLayer;
using LorreLio.Repositories.SolrivoV2;

namespace SolbeTo.Services
{
    public interface IDatasetServices
    {
        /// <summary>
        /// Create is synchronous yet takes a CancellationToken. Its filters are the public flag, a
        /// maximum image rank, open-events-only, a number of years of events and a
        /// PublishRestriction, and DataSetModelEnum picks the model.
        /// </summary>
        bool Create(string sqliteDbPath, int collectionId, bool isPublicData, int maxImageRank, bool openEventsOnly,
            int eventsNumberOfYears, PublishRestriction restrictionFilter, CancellationToken token, DataSetModelEnum model);
        Task<List<ViewModels.CloudDataset>> GetCloudDatasetsAsync(bool isPublic);
        /// <summary>
        /// Besides the path, progress and token, the upload takes the description, validity date,
        /// customer, collection, garden url and app version.
        /// </summary>
        Task<bool> SendFileToCloudAsync(string path, string description, bool isPublicData, string persInit, DateTime validUntilUtc, string customerUuId, int collectionId, IProgress<StorageProgress> progress, CancellationToken token, string gardenUrl, string appVersion);
        Task DeleteDatasetAsync(int customerId, int collectionId, string fileName, string initials);
        Task SendUsersToCloudDatabase(List<CustomerUser> users);
        string LastErrorMessage { get; set; }
        Task CleanupCloudDataSets();
        /// <summary>
        /// Three overloads return DatabaseVersion: async and sync from a file path, and sync from
        /// an IDbConnection.
        /// </summary>
        Task<DatabaseVersion> GetDatabaseVersionAsync(string sqliteDbPath);
        DatabaseVersion GetDatabaseVersion(string sqliteDbPath);
        DatabaseVersion GetDatabaseVersion(IDbConnection db);
        /// <summary>
        /// SaveNote targets one collection and SaveGroup a list of collection ids; both take the
        /// server uri and API key directly.
        /// </summary>
        Task SaveNote(string institutionUuid, int collectionId, string note, string webServerAbsoluteUri, string apiKey);
        Task SaveGroup(string institutionUuid, List<int> collectionIds, string version, string group, string webServerAbsoluteUri, string apiKey);
    }
}
