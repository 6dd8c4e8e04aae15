/*
 * Reads the institution record through the globals' open SQL Server connection and exposes its
 * UUID as a Guid.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TellaZo.DataLayer.Model;
using LorreLio.Repositories;

namespace SolbeTo.Services
{
    public class InstitutionService : IInstitutionService
    {
        private readonly IGlobalsService _globalsService;

        public InstitutionService(IGlobalsService globalsService)
        {
            _globalsService = globalsService;
        }

        public async Task<Institution> GetInstitutionAsync()
        {
            using (var repoSource = new InstitutionRepo("SERVER", _globalsService.DatabaseConnection))
            {
                // Fetches every row and returns the first; an empty table throws
                // InvalidOperationException, and DatabaseConnection must already be open.
                return (await repoSource.FetchAllAsync()).First();
            }
        }

        public async Task<Guid> GetInstitutionUuIdAsync()
        {
            var institution = await GetInstitutionAsync();
            return new Guid(institution.InstUuid);
        }
        
        /// <summary>
        /// Returns true in every case.
        /// </summary>
        public bool RegisteredCustomer()
        {
            return true;
        }
    }
}
