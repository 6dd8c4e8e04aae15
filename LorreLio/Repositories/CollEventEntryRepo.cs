/*
 * Supplies the SQL that writes CollEventEntry rows. SQLStatement maps an insert, update or delete
 * request to one parameterized statement keyed by EventEntryID, and passes any other request type
 * to RepositoryBase. CollEventRepo adds an instance of this class to its DetailRepositories.
 */
using TellaZo.DataLayer;

namespace LorreLio.Repositories {
	public class CollEventEntryRepo : RepositoryBase {

    	private const string collEventEntryInsert = "INSERT INTO CollEventEntry" +
            "(EventEntryID,EventID,EntryKind,EntryName,ObjectID,ItemID,TaxonID,PlaceID,EntryStatus,EntryStatusDate,EntryInfo1,EntryInfo2,Comment,ImageFull,SortSeq, RegInit,RegDate,ModInit,ModDate) " +
            "VALUES(@EventEntryID,@EventID,@EntryKind,@EntryName,@ObjectID,@ItemID,@TaxonID,@PlaceID,@EntryStatus,@EntryStatusDate,@EntryInfo1,@EntryInfo2,@Comment,@ImageFull,@SortSeq, @RegInit,@RegDate,@ModInit,@ModDate)";

    	/// <summary>
    	/// Every column except the key is rewritten, RegInit and RegDate included, so the object
    	/// passed must still carry its registration values.
    	/// </summary>
    	private const string collEventEntryUpdate = "UPDATE CollEventEntry SET " +
            "EventID = @EventID, EntryKind = @EntryKind,EntryName = @EntryName, ObjectID = @ObjectID ,ItemID = @ItemID, TaxonID = @TaxonID,PlaceID = @PlaceID, EntryStatus = @EntryStatus,EntryStatusDate = @EntryStatusDate , EntryInfo1 = @EntryInfo1,EntryInfo2 = @EntryInfo2, Comment = @Comment,ImageFull = @ImageFull, SortSeq = @SortSeq,  RegInit = @RegInit ,RegDate = @RegDate, ModInit = @ModInit,ModDate = @ModDate " +
            "WHERE EventEntryID = @EventEntryID";

        private const string collEventEntryDelete = "DELETE FROM CollEventEntry WHERE EventEntryID = @EventEntryID";

        public CollEventEntryRepo(string _domainID) : base(_domainID) { }
        public override string SQLStatement(SQLUpdateType _updateType)
        {
            switch (_updateType)
            {
                case SQLUpdateType.Insert: return collEventEntryInsert;
                case SQLUpdateType.Update: return collEventEntryUpdate;
                case SQLUpdateType.Delete: return collEventEntryDelete;
                default: return base.SQLStatement(_updateType);
            }
        }
    }
}
