using System.Collections.Generic;

namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// The collection part of a briefcase: accessions with their items, localities, images and
    /// events, and the pick lists of values already used on the items.
    /// </summary>
    public class BriefcaseCollectionData
    {
        public List<CollObject> CollObjects { get; set; } = new List<CollObject>();
        public List<Locality> Localities { get; set; } = new List<Locality>();
        public List<Image> CollImages { get; set; } = new List<Image>();
        public List<CollEvent> CollEvents { get; set; } = new List<CollEvent>();

        // Pick lists, one per item column (SelfPopList.ColumnName).
        public List<SelfPopList> LocationRefs { get; set; } = new List<SelfPopList>();
        public List<SelfPopList> LocationSubRefs { get; set; } = new List<SelfPopList>();
        public List<SelfPopList> Propagules { get; set; } = new List<SelfPopList>();
        public List<SelfPopList> Treatments { get; set; } = new List<SelfPopList>();
        public List<SelfPopList> Environments { get; set; } = new List<SelfPopList>();
        public List<SelfPopList> Mediums { get; set; } = new List<SelfPopList>();
        public List<SelfPopList> Containers { get; set; } = new List<SelfPopList>();
    }
}
