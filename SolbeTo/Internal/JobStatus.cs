namespace SolbeTo.Internal
{
    /// <summary>
    /// The ExJobStatus of an inbox job, as SignalRecord.JobStatus carries it.
    /// </summary>
    public static class JobStatus
    {
        /// <summary>
        /// The job was created and nothing of it has been accepted yet.
        /// </summary>
        public const int NONE = 0;
    }
}
