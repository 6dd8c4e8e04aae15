/*
 * Defines the /updateconnectionstring request, which carries a customer uuid and a connection
 * string and is answered by one boolean result.
 */
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
    [Route("/updateconnectionstring")]
    public class UpdateConnectionString : IReturn<UpdateConnectionStringResponse>
    {
        public string CustomerUuid { get; set; }
        public string ConnectionString { get; set; }
    }

    public class UpdateConnectionStringResponse 
    {
        public bool Result { get; set; }
    }
}
