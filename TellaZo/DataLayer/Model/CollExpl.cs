/*
 * CollExpl holds a CollID, a WSUrl string, twelve separately named byte-array image properties,
 * and last-modification text, initials and timestamps. All are plain auto-properties with no
 * change notification or validation.
 */
using System;

namespace TellaZo.DataLayer.Model
{
    public class CollExpl : EntityBase
    {
        public int CollID { get; set; }
        public string WSUrl { get; set; }
        public byte[] Image01 { get; set; }
        public byte[] Image02 { get; set; }
        public byte[] Image03 { get; set; }
        public byte[] Image04 { get; set; }
        public byte[] Image05 { get; set; }
        public byte[] Image06 { get; set; }
        public byte[] Image07 { get; set; }
        public byte[] Image08 { get; set; }
        public byte[] Image09 { get; set; }
        public byte[] Image10 { get; set; }
        public byte[] Image11 { get; set; }
        public byte[] Image12 { get; set; }
        public DateTime LastModDate { get; set; }
        public string LastModText { get; set; }
        public string ModInit { get; set; }
        public DateTime ModDate { get; set; }
    }
}
