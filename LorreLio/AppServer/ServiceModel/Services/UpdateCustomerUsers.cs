/*
 * Defines the /updatecustomerusers request, which sends an institution uuid with a list of
 * CustomerUser records. The reply reports separate counts for updated and added users.
 */
using System.Collections.Generic;
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
    [Route("/updatecustomerusers")]
    public class UpdateCustomerUsers :  IReturn<UpdateCustomerUsersResponse>
    {
        /// <summary>
        /// IrisGlobal.Config.InstitutionUidAsString
        /// </summary>
        public string InstitutionUuId { get; set; }
        public List<CustomerUser> Users { get; set; }
    }

    public class UpdateCustomerUsersResponse
    {
        public int UpdatedCount { get; set; }
        public int AddedCount { get; set; }
    }
}
