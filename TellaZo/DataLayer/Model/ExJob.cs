using System;
using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// An import job of the Iris inbox (table ExJob): the rows of one upload are staged under its
    /// JobID, and ExJobStatus and StatusInfo report how the import went.
    /// </summary>
    public class ExJob : EntityBase
    {
        [Key]
        public int JobID { get; set; }

        public int CollID { get; set; }
        public int ExJobStatus { get; set; }
        public int ExJobKind { get; set; }
        public int SourceType { get; set; }
        public string SourceName { get; set; }
        public string SourceVersion { get; set; }
        public string StatusInfo { get; set; }
        public string ModInit { get; set; }
        public DateTime ModDate { get; set; }
        public string RegInit { get; set; }
        public DateTime RegDate { get; set; }
    }
}
