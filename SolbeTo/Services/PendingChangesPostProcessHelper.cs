/*
 * Finds the Iris import jobs that imported the CSV files of a work folder, then reports the
 * accessions and items those jobs wrote to the AppServer as the processed records of one upload.
 * GatherJobInformation matches jobs to files by bare file name, and UploadJobInformation turns the
 * jobs into ProcessedRecord rows and posts them in a single SaveProcessingData request. Both steps
 * open their own ExJobRepo("SERVER"). GatherJobInformation registers the globals with the server
 * connection string before it opens its repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolbeTo.Internal;
using SolbeTo.WebClients;
using LorreLio.AppServer.ServiceModel.Services;
using LorreLio.Repositories;
using Newtonsoft.Json;
using NLog;
using TellaZo.DataLayer.Model;

namespace SolbeTo.Services
{
    /// <summary>
    /// What the Iris import jobs of a submission wrote, sent to the AppServer as the processed records
    /// of the upload (SaveProcessingData).
    /// </summary>
    public static class PendingChangesPostProcessHelper
    {
        /// <summary>
        /// The import jobs of the CSV files in the work folder: Iris names each job after the file it
        /// imported (SourceName).
        /// </summary>
        public static List<ExJob> GatherJobInformation(string workFolder)
        {
            // This runs before JobsOf creates its ExJobRepo, so the registration is in place
            // before the repository is opened.
            GlobalsService.RegisterServiceStack(null, ServerConnectionStringService.Get());
            // Only the top folder is searched, and the paths are cut to bare names such as
            // "a.csv", because SourceName holds a bare file name. An empty folder matches no job.
            return JobsOf(Directory.GetFiles(workFolder, "*.csv").Select(Path.GetFileName).ToList());
        }

        private static List<ExJob> JobsOf(List<string> csvFiles)
        {
            using (var repo = new ExJobRepo("SERVER"))
            {
                // Every job is fetched and then filtered in memory. The match uses the default
                // string equality, so it is case-sensitive.
                return Task.Run(() => repo.FetchAllAsync()).Result.Where(j => csvFiles.Contains(j.SourceName)).ToList();
            }
        }

        /// <summary>
        /// Sends the accessions and items the jobs wrote, NEW_ for the files of new records. A failure
        /// is logged only.
        /// </summary>
        public static void UploadJobInformation(string recordUuid, bool partialSubmission, List<ExJob> exJobs, Logger logger)
        {
            // Every exception, including a failed repository lookup inside ProcessedRecords, ends
            // in the log, so the caller never sees a failure.
            try
            {
                var gs = new GlobalsService(new LoggingService());
                // Initialize must finish before InstitutionGuid and WebServer are read below.
                Task.Run(async () => await gs.Initialize()).Wait();
                var request = new SaveProcessingData
                {
                    CustomerUuId = gs.InstitutionGuid.ToString(),
                    ChangeUuId = recordUuid,
                    Data = JsonConvert.SerializeObject(ProcessedRecords(exJobs)),
                    PartialSubmission = partialSubmission
                };
                using (var client = new PolicyServiceClient(gs.WebServer.AbsoluteUri))
                {
                    // The proxy and the credentials are set on the client before the request is
                    // sent.
                    ServicesProcedures.SetupProxy(client);
                    ServicesProcedures.SetupCredentials(client, gs);
                    var response = Task.Run(() => client.SendAsync(request)).Result;
                    logger.Info($"{nameof(UploadJobInformation)} {recordUuid}: {response.Result}");
                }
            }
            catch (Exception e)
            {
                logger.Error(e, $"{nameof(UploadJobInformation)} FAILED {recordUuid}");
            }
        }

        private static List<ProcessedRecord> ProcessedRecords(List<ExJob> exJobs)
        {
            var records = new List<ProcessedRecord>();
            using (var repo = new ExJobRepo("SERVER"))
            {
                foreach (var job in exJobs)
                {
                    // A job whose type starts with "NEW" gets prefixed names, for example
                    // NEW_COLLOBJECT instead of COLLOBJECT.
                    var type = SignalRecord.ToRecordType(job.SourceName);
                    var prefix = type.StartsWith("NEW") ? "NEW_" : string.Empty;
                    // The accession and item tests are separate, so a type matching neither adds
                    // no rows.
                    if (type.EndsWith(SignalRecord.AccessionType))
                        records.AddRange(repo.GetCollObjectsByJobID(job.JobID).Select(o => new ProcessedRecord { Type = prefix + "COLLOBJECT", Id = o.ObjectID, Text = o.AccNoFull }));
                    if (type.EndsWith(SignalRecord.ItemType))
                        records.AddRange(repo.GetCollItemsByJobID(job.JobID).Select(i => new ProcessedRecord { Type = prefix + "COLLITEM", Id = i.ItemID, Text = i.ItemAccNoFull }));
                }
            }

            // With no jobs the list is empty, and the request carries "[]" as its data.
            return records;
        }
    }
}
