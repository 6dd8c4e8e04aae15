/*
 * Declares setting and checking version 2, asking whether this version may run, and checking for
 * an update with a status message.
 */
using System.Threading.Tasks;
using LorreLio.AppServer.ServiceModel.Services;

namespace SolbeTo.Services
{
    public interface ISolrivoVersionService
    {
        Task<bool> SetToVersion2Async();
        Task<bool> IsVersion2Async();
        Task<VersionCheckResponse> CanRunThisVersion();
        Task<(bool IsBehindTheServer, string VersionStatusMessage)> CheckForUpdate();
    }
}
