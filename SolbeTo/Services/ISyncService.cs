/*
 * Contract for finding a collection id from a path and for sending a path to an inbox
 * asynchronously, with text progress and cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SolbeTo.Services
{
    public interface ISyncService
    {
        int GetCollectionId(string path);

        int JobId { get; set; }

        Task<int> SendToInbox(string path, IProgress<string> progress, CancellationToken cancellationToken = default);
    }
}
