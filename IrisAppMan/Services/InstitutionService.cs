/*
 * Reads the institution held in the server database and hands it back either as the full record or
 * as its uuid parsed into a Guid.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IrisAppMan.Internal;
using LorreLio.DataLayer.Model;
using LorreLio.Repositories;

namespace IrisAppMan.Services
{
    public class InstitutionService : IInstitutionService
    {
        public async Task<Institution> GetInstitutionAsync()
        {
            //pull data in from remote database for sync to client
            using (var repoSource = new InstitutionRepo("SERVER", SqlServerOrmLiteDialectProviderEx.Instance.GetConnection()))
            {
				// All rows are fetched and the first is returned; an empty table makes First
				// throw.
				return (await repoSource.FetchAllAsync()).First();
			}

        }

        public async Task<Guid> GetInstitutionUuIdAsync()
        {
            var institution = await GetInstitutionAsync();
            return new Guid(institution.InstUuid);
        }
    }
}
