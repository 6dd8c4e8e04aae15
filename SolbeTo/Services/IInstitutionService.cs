/*
 * Declares async reads of the Institution and its uuid, plus a synchronous registered-customer
 * check.
 */
using System;
using System.Threading.Tasks;
using TellaZo.DataLayer.Model;

namespace SolbeTo.Services
{
    public interface IInstitutionService
    {
        Task<Institution> GetInstitutionAsync();
        Task<Guid> GetInstitutionUuIdAsync();
        bool RegisteredCustomer();
    }
}
