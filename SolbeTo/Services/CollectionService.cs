/*
 * Loads every collection through a repository opened and disposed on each call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TellaZo.DataLayer.Model;
using LorreLio.Repositories;

namespace SolbeTo.Services
{
    public class CollectionService : ICollectionService
    {
        public async Task<List<Collection>> GetAllCollectionsAsync()
        {
            using (var repo = new CollectionRepo("SERVER"))
            {
                // ToList runs inside the using, so all rows are read before the repository closes.
                return (await repo.FetchAllAsync()).ToList();
            }
        }
    }
}
