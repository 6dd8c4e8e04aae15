namespace TellaZo.DataLayer.Model
{
    /// <summary>
    /// Everything read from Iris for one briefcase: the filter it was read with, the shared lookup
    /// data (CoreData) and the collection's own records (CollectionData).
    /// </summary>
    public class BriefcaseData
    {
        public BriefcaseData(BriefcaseFilter filter)
        {
            Filter = filter;
        }

        public BriefcaseFilter Filter { get; }
        public BriefcaseCoreData CoreData { get; } = new BriefcaseCoreData();
        public BriefcaseCollectionData CollectionData { get; } = new BriefcaseCollectionData();
    }
}
