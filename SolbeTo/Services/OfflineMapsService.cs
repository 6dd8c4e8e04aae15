/*
 * Wraps the app server's offline-map requests for the signed-in customer. Listing, registering,
 * renaming and deleting a map each open a new service client from the globals service and send one
 * request with the customer id; the changing requests also send the user's initials. Each returns
 * the server's answer. Uploading the map file is a separate step through CloudService. That step
 * returns the cloud file name, which RegisterNewMapWithTheCloud then records together with the
 * map's description, size and attribution.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using LorreLio.AppServer.ServiceModel.DataLayer;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.BusinessLayer.Services;
using Microsoft.WindowsAzure.Storage.Core.Util;
using ServiceStack;

namespace SolbeTo.Services
{
    public class OfflineMapsService : IOfflineMapsService
    {
        /// <summary>
        /// Supplies the customer id, institution guid and initials sent with every request, and is
        /// what CreateClient builds each client from.
        /// </summary>
        private readonly IGlobalsService _globalsService;
        private readonly ISolrivoVersionService _solrivoVersionService;
        private readonly ILoggingService _loggingService;

        public OfflineMapsService(IGlobalsService globalsService, ISolrivoVersionService solrivoVersionService, ILoggingService loggingService)
        {
            _globalsService = globalsService;
            _solrivoVersionService = solrivoVersionService;
            _loggingService = loggingService;
        }

        public async Task<List<OfflineMap>> GetOffLineMapsAsync()
        {
            // A client is created and disposed on every call, so nothing is kept between requests.
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                var response = await client.SendAsync(new OfflineMapList
                {
                    CustomerUuid = _globalsService.InstitutionGuid.ToString(),
                    CustomerId = _globalsService.CustomerId
                });

                // A response without a list gives an empty list, so callers never get null from
                // this method.
                return response.OfflineMaps ?? new List<OfflineMap>();
            }
        }

        /// <summary>
        /// A customer on version 2 (V5) gets its maps in the V5 storage. Returns the cloud file
        /// name, or an empty string when storage refuses the upload or it is cancelled.
        /// </summary>
        public async Task<string> SendMapToCloud(string path, bool isPublicData, IProgress<StorageProgress> progress, CancellationToken token)
        {
            // The storage credential type is decided again on every call, by asking the version
            // service, and it picks the storage area the file goes to.
            var requestType = await _solrivoVersionService.IsVersion2Async()
                ? FileStorageCredentialsTypeEnum.UploadOfflineMapV5
                : FileStorageCredentialsTypeEnum.UploadOfflineMap;
            _loggingService.Info($"SendMapToCloud {path}, {requestType}");

            // The upload reports progress and honours the token. Its result is the name to pass on
            // to RegisterNewMapWithTheCloud.
            var name = await CloudService.UploadFile(_globalsService, path, requestType, isPublicData, progress, token);
            // An empty or null name is only logged and is still returned, so the caller must check
            // it before registering the map.
            if (string.IsNullOrEmpty(name))
            {
                _loggingService.Info("SendMapToCloud: not uploaded (not allowed or cancelled)");
            }

            return name;
        }

        public async Task<bool> RegisterNewMapWithTheCloud(string originalFileName, string cloudFileName, int collectionId,
            string description, long fileSize, string attr, string attrExt, string attrUrl, bool isPublic)
        {
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                // The description becomes the map's name, and the cloud file name ties this record
                // to the file that SendMapToCloud uploaded.
                var response = await client.SendAsync(new OfflineMapRegister
                {
                    CustomerId = _globalsService.CustomerId,
                    CollectionId = collectionId,
                    MapName = description,
                    FileSize = fileSize,
                    CloudFileName = cloudFileName,
                    PersInit = _globalsService.PersInit,
                    OriginalFileName = originalFileName,
                    AttributionName = attr,
                    AttributionNameExtended = attrExt,
                    AttributionUrl = attrUrl,
                    IsPublic = isPublic
                });

                // The server's flag is returned as it is. Exceptions from SendAsync reach the
                // caller.
                return response.Result;
            }
        }

        public async Task<bool> DeleteMap(string mapUuid)
        {
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                var response = await client.SendAsync(new OfflineMapDelete
                {
                    CustomerId = _globalsService.CustomerId,
                    MapUuid = mapUuid,
                    PersInit = _globalsService.PersInit
                });

                return response.Result;
            }
        }

        public async Task<bool> RenameMap(OfflineMap selectedMap, string newName)
        {
            using (var client = ServicesProcedures.CreateClient(_globalsService))
            {
                // The selected map's own collection and uuid identify it; only the name sent is
                // new.
                var response = await client.SendAsync(new OfflineMapRename
                {
                    CustomerId = _globalsService.CustomerId,
                    CollectionId = selectedMap.CollId,
                    MapUuid = selectedMap.MapUuid,
                    PersInit = _globalsService.PersInit,
                    NewName = newName
                });

                return response.Result;
            }
        }
    }
}
