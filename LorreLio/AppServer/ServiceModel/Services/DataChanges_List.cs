/*
 * ServiceStack request and response messages for listing data change records. Each request class
 * gets a URL from its Route attribute and names its response type through IReturn, so a typed
 * client call returns the matching response holding a list of DataChanges.
 */
using System.Collections.Generic;
using LorreLio.AppServer.ServiceModel.DataLayer;
using ServiceStack;

namespace LorreLio.AppServer.ServiceModel.Services
{
    [Route("/datachanges")]
    public class DataChangesList : IReturn<DataChangesListResponse>
    {
        public bool AllUsers { get; set; }
        public string UploadedBy { get; set; }
        public int CustomerId { get; set; }
    }

    public class DataChangesListResponse
    {
        public List<DataChanges> Result { get; set; }
    }
    
    [Route("/datachangesv2")]
    public class DataChangesListV2 : IReturn<DataChangesListV2Response>
    {
        public bool AllUsers { get; set; }
        public string UploadedBy { get; set; }
        public string InstitutionUuid { get; set; }
        public bool ReadyRecords { get; set; }
        public bool ProcessedRecords { get; set; }
        public string Culture { get; set; }
    }
    
    public class DataChangesListV2Response
    {
        /// <summary>
        /// Starts as an empty list, so a response that only sets Error still carries a non-null
        /// Result.
        /// </summary>
        public List<DataChanges> Result { get; set; } = new List<DataChanges>();
        public string Error { get; set; }
    }
}
