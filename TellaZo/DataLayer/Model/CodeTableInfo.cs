using System;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// Row count and latest change of one lookup table. LastModDate is null for an empty table.
    /// </summary>
    public class CodeTableInfo
    {
        public string TableName { get; set; }
        public int RecordCount { get; set; }
        public DateTime? LastModDate { get; set; }
    }
}
