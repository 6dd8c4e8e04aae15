namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// What goes into a briefcase: collection CollID, images up to rank MaxImageRank (0 for all),
    /// the publish restrictions applied, and the events (only open ones if OpenEventsOnly, and of
    /// the last YearsEvents years if above 0).
    /// </summary>
    public class BriefcaseFilter
    {
        public int CollID { get; set; }
        public int MaxImageRank { get; set; }
        public PublishRestriction RestrictionFilter { get; set; }
        public bool OpenEventsOnly { get; set; }
        public int YearsEvents { get; set; }
    }
}
