/*
 * Declares an async load of all Collection records as a list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TellaZo.DataLayer.Model;

namespace SolbeTo.Services
{
    public interface ICollectionService
    {
        Task<List<Collection>> GetAllCollectionsAsync();
    }
}
