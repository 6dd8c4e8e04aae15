/*
 * Supplies the parameterized statements that insert, update and delete CollInsp rows, keyed by
 * InspID. SQLStatement picks one by update type and passes any other type to RepositoryBase.
 * CollEventRepo registers an instance as one of its detail repositories, next to the entry
 * repository.
 */
using TellaZo.DataLayer;

namespace LorreLio.Repositories {
	public class CollInspRepo : RepositoryBase {

    	/// <summary>
    	/// InspID comes from the caller. The risk values are written as RiskOfDamage and
    	/// RiskTargetOccupancy, the same names CollEventRepo reads or aliases them to.
    	/// </summary>
    	private const string collInspInsert = "INSERT INTO CollInsp " +
            "(InspID, EventID, EntryKind, EntryName, ObjectID, ItemID, EntryStatus, EntryStatusDate, EntryInfo1, EntryInfo2, InspDate, OverallCondID, OverallValueID, AgeClassID, LifeTimeID, PhysCond, StructCond, WorkTypeIDs, WorkPriority, SafetyRisk, Management, RootDamage, StemDamage, BranchDamage, DecayDamage, DiseaseDamage, PestDamage, Height, Trunks, StemDiam, StemGirth, CrownN, CrownS, CrownE, CrownW, Comment, SortSeq " +
            ", RegInit, RegDate, ModInit, ModDate, RiskOfDamage, RiskTargetOccupancy, RiskScore, RiskComment) " +
            " VALUES(@InspID, @EventID, @EntryKind, @EntryName, @ObjectID, @ItemID, @EntryStatus, @EntryStatusDate, @EntryInfo1, @EntryInfo2, @InspDate, @OverallCondID, @OverallValueID, @AgeClassID, @LifeTimeID, @PhysCond, @StructCond, @WorkTypeIDs, @WorkPriority, @SafetyRisk, @Management, @RootDamage, @StemDamage, @BranchDamage, @DecayDamage, @DiseaseDamage, @PestDamage, @Height, @Trunks, @StemDiam, @StemGirth, @CrownN, @CrownS, @CrownE, @CrownW, @Comment, @SortSeq, " +
            " @RegInit, @RegDate, @ModInit, @ModDate, @RiskOfDamage, @RiskTargetOccupancy, @RiskScore, @RiskComment )";

    	/// <summary>
    	/// Every column but InspID is overwritten, EventID included, so an update can move a row to
    	/// another event. It also replaces RegInit and RegDate with whatever the object holds.
    	/// </summary>
    	private const string collInspUpdate = "UPDATE CollInsp SET " +
            "EventID = @EventID,EntryKind = @EntryKind,EntryName = @EntryName,ObjectID = @ObjectID,ItemID = @ItemID,EntryStatus = @EntryStatus,EntryStatusDate = @EntryStatusDate,EntryInfo1 = @EntryInfo1,EntryInfo2 = @EntryInfo2, InspDate = @InspDate,OverallCondID = @OverallCondID,OverallValueID = @OverallValueID,AgeClassID = @AgeClassID, LifeTimeID = @LifeTimeID,PhysCond = @PhysCond,StructCond = @StructCond,WorkTypeIDs = @WorkTypeIDs, WorkPriority = @WorkPriority,SafetyRisk = @SafetyRisk,Management = @Management,RootDamage = @RootDamage, StemDamage = @StemDamage,BranchDamage = @BranchDamage,DecayDamage = @DecayDamage,DiseaseDamage = @DiseaseDamage, PestDamage = @PestDamage,Height = @Height,Trunks = @Trunks,StemDiam = @StemDiam,StemGirth = @StemGirth,CrownN = @CrownN, CrownS = @CrownS,CrownE = @CrownE,CrownW = @CrownW,Comment = @Comment,SortSeq = @SortSeq,  RegInit = @RegInit,RegDate = @RegDate,ModInit = @ModInit,ModDate = @ModDate, RiskOfDamage=@RiskOfDamage, RiskTargetOccupancy=@RiskTargetOccupancy, RiskScore=@RiskScore, RiskComment=@RiskComment " +
            "WHERE InspID = @InspID";

        /// <summary>
        /// Removes one inspection row by key; its event row is left in place.
        /// </summary>
        private const string collInspDelete = "DELETE FROM CollInsp WHERE InspID = @InspID";

        public CollInspRepo(string _domainID) : base(_domainID) { }
        public override string SQLStatement(SQLUpdateType _updateType)
        {
            switch (_updateType)
            {
                case SQLUpdateType.Insert: return collInspInsert;
                case SQLUpdateType.Update: return collInspUpdate;
                case SQLUpdateType.Delete: return collInspDelete;
                default: return base.SQLStatement(_updateType);
            }
        }
    }
}
