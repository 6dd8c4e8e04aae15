/*
 * Declares offline-map handling: listing maps, uploading a map file with progress and
 * cancellation, registering a map with its attribution, size and visibility, deleting and
 * renaming. SendMapToCloud returns a string, and RegisterNewMapWithTheCloud takes a cloudFileName.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LorreLio.AppServer.ServiceModel.DataLayer;
using Microsoft.WindowsAzure.Storage.Core.Util;

namespace SolbeTo.Services
{
    public interface IOfflineMapsService
    {
        Task<List<OfflineMap>> GetOffLineMapsAsync();
        Task<string> SendMapToCloud(string path, bool isPublicData, IProgress<StorageProgress> progress, CancellationToken token);
        Task<bool> RegisterNewMapWithTheCloud(string originalFileName, string cloudFileName, int collectionId,
            string description, long fileSize, string attr, string attrExt, string attrUrl, bool isPublic);
        Task<bool> DeleteMap(string mapUuid);
        Task<bool> RenameMap(OfflineMap selectedMap, string newName);
    }
}
