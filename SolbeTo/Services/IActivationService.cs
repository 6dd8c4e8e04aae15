/*
 * Declares an async fetch of a temporary code for a personnel init.
 */
using System.Threading.Tasks;
using ServiceStack;
using LorreLio.AppServer.ServiceModel.Services;

namespace SolbeTo.Services
{
    public interface IActivationService
    {
        Task<string> GetTemporaryCode(string persInit);
    }
}
