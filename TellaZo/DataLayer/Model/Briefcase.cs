using System;
using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// A briefcase, the set of a collection's records handed out to a device (table Briefcase).
    /// BriefcaseUuid is a Guid in text form.
    /// </summary>
    public class Briefcase : EntityBase
    {
        [Key]
        public string BriefcaseUuid { get; set; }

        public int BriefcaseID { get; set; }
        public int CollID { get; set; }
        public BriefcaseStatus Status { get; set; }
        public string ModInit { get; set; }
        public DateTime ModDate { get; set; }
        public string RegInit { get; set; }
        public DateTime RegDate { get; set; }
    }
}
