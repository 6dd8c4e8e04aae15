/*
 * Declares uploading a file to cloud storage with Azure StorageProgress reporting and a
 * cancellation token, returning a string.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage.Core.Util;
// ReSharper disable CommentTypo

namespace SolbeTo.Services
{
    public interface ICloudService
    {
        Task<string> SendFileToCloud(string path, bool isPublic, IProgress<StorageProgress> progress, CancellationToken token);
    }
}
