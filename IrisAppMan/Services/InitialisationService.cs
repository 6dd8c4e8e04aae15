/*
 * Creates a customer record on a remote service for the local institution and returns the new
 * customer's id. It reads the institution by its uuid and the person by their initials from the
 * server database, each through a short-lived repository with its own connection. It then builds
 * one InitClient request from both rows and awaits the reply.
 */
using IrisAppMan.Internal;
using LorreLio.AppServer.ServiceModel.Services;
using ServiceStack;
using LorreLio.Repositories;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;

namespace IrisAppMan.Services
{
    public class InitialisationService: IInitialisationService
    {
        public async Task<int> InitialiseCustomer(string institutionUuId, string persInit, string baseUrl)
        {
            //get institution name using uuid
            LorreLio.DataLayer.Model.Institution institution;
            using (var irepo = new InstitutionRepo("SERVER", SqlServerOrmLiteDialectProviderEx.Instance.GetConnection()))
            {
                // The whole table is loaded and matched without regard to case by upper-casing
                // both sides; First throws when no row has this uuid.
                institution = irepo.FetchAll().First(i => i.InstUuid.ToUpper() == institutionUuId.ToUpper());
            }

            // get the person responsible using their person initials
            LorreLio.DataLayer.Model.Personnel contact;
            using (var prepo = new PersonnelRepo("SERVER", SqlServerOrmLiteDialectProviderEx.Instance.GetConnection()))
            {
                contact = prepo.FetchAll().First(p => p.PersInit.ToUpper() == persInit.ToUpper());
            }

            //take their full name for contact name and their email for contact email
            using (var client = new XmlServiceClient(baseUrl))
            {
                var request = new InitClient()
                {
                    CustomerUuid = institutionUuId,
                    PersInit = persInit,
                    ContactName = contact.FullName,
                    CustomerEmail = contact.EMail ?? ConfigurationManager.AppSettings["DefaultContactEmail"],
                    CustomerName = institution.Instname
                };

                var response = await client.SendAsync<InitClientResponse>(request);

                return response.CustomerId;
            }
        }
    }
}
