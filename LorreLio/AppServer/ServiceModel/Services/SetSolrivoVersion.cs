using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
    /// <summary>
    /// Stores the Solrivo version for a customer; the response echoes back the version and a success
    /// flag.
    /// </summary>
    [Route("/setfloriaversion")]
    public class SetSolrivoVersion : IReturn<SetSolrivoVersionResponse> 
    {
        public string CustomerUuid { get; set; }
        public string Version { get; set; }
    }

    public class SetSolrivoVersionResponse
    {
        public string Version { get; set; }
        public bool Success { get; set; }
    }
}
