/*
 * Copies field values from source records (accessions, accession materials, multimedia, tickets,
 * assessments and their entries) onto target row objects, turning UUIDs into integer ids, code
 * values into code-list ids and dates into date strings. Each public Convert method fills a target
 * passed in by the caller, except ConvertMultimedia, which builds a new Image. Each logs start and
 * finish and reports the outcome as a tuple whose flag is false, with a message, when a check
 * fails or an exception is raised during the mapping. Code lookups search a list loaded once by
 * the database constructor; the logging-only constructor leaves that list empty, so every code
 * lookup then yields null. ConvertMaterial also reads the stored database version to choose
 * between the old and new item-condition enums.
 */
using System;
using System.Collections.Generic;
using LorreLio.BusinessLayer.Services;
using LorreLio.Repositories;
using LorreLio.Repositories.SolrivoV2;
using System.Data;
using System.Linq;
using System.Text;
using ServiceStack.OrmLite;
using LorreLio.BusinessLayer.Post.Pocos;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using TellaZo.DataLayer2.Model;
using TellaZo.DataLayer2.Utils;
using Image = TellaZo.DataLayer.Model.Image;
using ServiceStack;
using Dapper;
using ServiceStack.Text;

namespace LorreLio.BusinessLayer.Post
{
    /// <summary>
    /// The fields are set once at construction and only read afterwards, so one instance can
    /// convert many records one after another without carrying anything over between calls.
    /// </summary>
    public class ConvertToIrisObjects
    {
        private readonly ILoggingService _loggingService;
        /// <summary>
        /// Set only by the database constructor; ConvertMaterial reads it to decide which condition
        /// enum applies.
        /// </summary>
        private readonly DatabaseVersion _databaseVersion;
        /// <summary>
        /// Starts empty for every instance; only the database constructor replaces it with the
        /// CodeList table, which GetIdSafe then searches in memory.
        /// </summary>
        private readonly List<CodeList> _codeLists = new List<CodeList>();
        
        /// <summary>
        /// Used for post and sync.
        /// </summary>
        public ConvertToIrisObjects(IDbConnection dbServer, ILoggingService loggingService, DatabaseVersion databaseVersion)
        {
            // The predicate matches every row, so the whole CodeList table is read here once and
            // later lookups need no database round trip; rows added after construction are not
            // seen by this instance.
            _codeLists = dbServer.Select<CodeList>(c=>true).ToList();
            _loggingService = loggingService;
            _databaseVersion = databaseVersion;
        }

        /// <summary>
        /// Only used for load.
        /// </summary>
        public ConvertToIrisObjects(ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }

        /// <summary>
        /// Overwrites the target's accession fields from the source and returns (true, null), or
        /// (false, message) when the update check fails or any mapping step throws. Fields are
        /// written one by one, so on failure the target may already be partly changed.
        /// </summary>
        public (bool,string) ConvertAccession(AccessionApp source, CollObjectApp21 target)
        {
            // Source: Solrivo.Accessions. Target: dbo.CollObject
            try
            {
                this._loggingService.Info("Starting ConvertAccession source: " + source.accessionNumber + ", target: " + target.AccNoFull);

                // This check must run before AccNoFull is overwritten below, because afterwards
                // the two numbers would always agree. For example, an update of A100 against a row
                // holding A101 throws here, and the catch returns the mismatch message.
                if (source.updateKind==(int)UpdateKind.Update && source.accessionNumber != target.AccNoFull)
                    throw new Exception($"The accession numbers do not match: {source.accessionNumber}, {target.AccNoFull}");

                // immediate members
                target.AccUuId = source.accessionUuid.ToString();
                // UUID links are stored as integer ids. Columns typed int? go through
                // ToNullableInt, the others through ToInt.
                target.CollID = source.collectionSiteUuid.ToInt();
                target.AccNoFull = source.accessionNumber;
                target.TaxonID = source.taxonUuid.ToInt();
                // GetIdSafe turns a code value into its CodeID within one code-list type. An
                // unknown or null code gives null instead of an exception.
                target.DetTypeID = GetIdSafe(source.identificationQualifierCode, CodeListType.IdentificationQualifier);
                target.AccNo = source.alternativeAccessionNumber;
                target.LocID = source.geographicLocationUuid.ToNullableInt();
                target.Habitat = source.collectionHabitat;
                target.OriginRef = source.otherCatalogNumbers;
                target.OriginName = source.donorDetails;
                target.ProvenanceID = GetIdSafe(source.provenanceCategoryCode, CodeListType.ProvenanceCategory);
                target.PropHistID = source.propagationHistoryUuid.ToNullableInt();
                target.Collector = source.collectionRecordedBy;
                target.CollNo = source.collectionRecordNumber;
                target.SpecCount = source.individualCount;
                target.MatTypeID = source.accessionMaterialTypeUuid.ToNullableInt();
                target.SexTypeID = GetIdSafe(source.sexCode, CodeListType.Sex);
                target.Comment = source.notes;
                target.AccTypeID = source.staffTeamUuid.ToNullableInt();
                target.DetPerson = source.identifiedBy;
                target.DetComment = source.identificationRemarks;
                target.RestrictID = source.significanceRankUuid.ToNullableInt();
                target.DetLevelID = GetIdSafe(source.identificationVerificationStatusCode, CodeListType.IdentificationVerificationStatusLevel);

                // complex mappings
                target.AccYear = DateRange.Year(source.accessionDate, source.accessionDateTo).ToString("0000");
                // Absent collection dates stay null instead of becoming a date string; the same
                // rule applies to the end date below.
                target.CollDate = source.collectionDate.HasValue ? new StringDate(source.collectionDate.Value).DateString : null;
                target.CollDateEnd = source.collectionDateTo.HasValue ? new StringDate(source.collectionDateTo.Value).DateString : null;
                // Unlike the collection dates, DetDate is always assigned from a DateRange,
                // whatever the two identification dates hold.
                target.DetDate = new DateRange(source.identifiedDate, source.identifiedDateTo).ToString();

                // A null or empty properties string skips the parse entirely, so Aspect, Slope and
                // CollDescr keep their current values.
                if (!string.IsNullOrEmpty(source.collectionProperties))
                {
                    // JSON that reads as no object gives null; then Aspect, Slope and CollDescr
                    // keep whatever value the target already had.
                    var props = source.collectionProperties.FromJson<AccessionCollectionProperties>();
                    if (props != null)
                    {
                        target.Aspect = props.Aspect;
                        target.Slope = props.Slope;
                        target.CollDescr = props.Description;
                    }
                }

                // metadata
                target.RegInit = source.insertedBy;
                // The audit fields are copied as they stand, and UpdateKind carries over the same
                // value that the update check above tested.
                target.RegDate = source.insertedUTC;
                target.ModInit = source.changedBy;
                target.ModDate = source.changedUTC;
                target.UpdateKind = source.updateKind;

                this._loggingService.Info("Finished ConvertAccession source: " + source.accessionNumber + ", target: " + target.AccNoFull);

                return (true, null);
            }
            catch (Exception ex)
            {
                // By the time of the catch, AccNoFull may already hold the source number, so the
                // logged target number can match the source even when the row held another.
                _loggingService.Error(ex, "Error in ConvertAccession source: " + source.accessionNumber + ", target: " + target.AccNoFull);
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Runs the shared CollItemApp mapping, then adds Content, which only this richer target
        /// type has. Content is written only when the shared mapping succeeded, so a failed
        /// conversion leaves it untouched.
        /// </summary>
        public (bool,string) ConvertMaterial(AccessionMaterialApp source, CollItemApp21 target)
        {
            // Source: Solrivo.AccessionMaterials Target: dbo.CollItem

            (bool rc, string message) res = ConvertMaterial(source, (CollItemApp) target);
            if (res.rc)
            {
                target.Content = source.materialContent;
            }
            return res;
        }

        /// <summary>
        /// Fills the target from an accession material. A number mismatch on update returns a
        /// failure directly instead of throwing, so that case writes no Error log entry. Exceptions
        /// raised by the mapping are logged and returned as (false, message).
        /// </summary>
        public (bool, string) ConvertMaterial(AccessionMaterialApp source, CollItemApp target)
        {
            // Source: Solrivo.AccessionMaterials Target: dbo.CollItem

            this._loggingService.Info($"Starting ConvertMaterial source: {source.materialNumber}, target: {target.ItemAccNoFull}");
            try
            {
                // check if the ids match on update
                if (source.updateKind == (int)UpdateKind.Update && source.materialNumber != target.ItemAccNoFull)
                {
                    // A null target number is reported as a missing material rather than as a
                    // mismatch between two numbers.
                    if (target.ItemAccNoFull == null)
                    {
                        return (false, $"The material {source.materialNumber} cannot be found. Please check if it was deleted in the records system.");
                    }
                    else
                    {
                        return (false, $"The material numbers do not match: source: {source.materialNumber}, target: {target.ItemAccNoFull}");
                    }
                }

                // immediate members
                target.ItemAccNoFull = source.materialNumber;
                target.ItemTypeID = source.materialGroupUuid.ToInt();
                // A qualifier that can't be converted to an int makes Convert.ToInt32 throw. The
                // catch below turns that into a failed conversion, with the earlier fields already
                // written.
                target.ItemNo = Convert.ToInt32(source.materialQualifier);
                target.ItemAccNoFull = source.materialNumber;
                target.PlaceID = source.collectionLocationUuid.ToInt();
                target.PlaceRef = source.locationReference;
                target.StatusID = source.statusUuid.ToInt();
                target.StatusPerson = source.statusRecordedBy;
                target.RestrictID = source.permitUuid.ToNullableInt();
                target.SpecimenCount = source.quantityAvailable;

                target.MapCoordX = source.originalCoordX;
                target.MapCoordY = source.originalCoordY;
                target.CoordLatDD = source.decimalLatitude;
                target.CoordLongDD = source.decimalLongitude;

                target.ExternalRef = source.externalReferenceNumber;
                target.Comment = source.notes;
                target.ItemConsNo = source.alternativeMaterialNumber;

                // The item-condition enum depends on the database version: versions flagged as old
                // use ToConditionTypeOld, and all others use ToConditionType. Both return null for
                // codes their enum lacks.
                if (IrisDatabaseVersions.UseOldItemCondition(_databaseVersion.IrisDbVersion))
                {
                    target.Condition = ToConditionTypeOld(source.conditionCode);
                }
                else
                {
                    target.Condition = ToConditionType(source.conditionCode);
                }
                // The raw condition code is kept as text as well. A custom code that neither enum
                // knows still reaches the target, while Condition is null.
                target.ItemConditionText = source.conditionCode;

                target.Height = source.height;
                target.Trunks = source.numberOfTrunks;
                target.StemDiam = source.diameter;
                target.StemGirth = source.girth;
                target.Altitude = source.altitude;
                target.CrownN = source.crownSizeNorth;
                target.CrownS = source.crownSizeSouth;
                target.CrownW = source.crownSizeWest;
                target.CrownE = source.crownSizeEast;
                target.PropEnvironment = source.environment;
                target.PropTreatment = source.treatment;
                target.PropMedium = source.medium;
                target.PropContainer = source.containerType;
                target.PropDuration = source.treatmentDuration;
                target.PropMaterial = source.propagule;

                target.LabelTypeID = source.labelTypeUuid.ToNullableInt();
                target.LabelTypeID2 = source.labelTypeUuid2.ToNullableInt();
                target.LabelStatusID = source.labelStatusUuid.ToNullableInt();
                target.LabelStatusID2 = source.labelStatusUuid2.ToNullableInt();
                // Convert.ToInt16 limits label counts to -32768..32767. A quantity of 40000 throws
                // an OverflowException, which fails the whole conversion; a null quantity clears
                // the count.
                if (source.labelQuantity != null)
                {
                    target.LabelCount = (int?)Convert.ToInt16(source.labelQuantity);
                }
                else
                {
                    target.LabelCount = null;
                }
                // The second label count follows the same null and range rules as the first.
                if (source.labelQuantity2 != null)
                {
                    target.LabelCount2 = (int?)Convert.ToInt16(source.labelQuantity2);
                }
                else
                {
                    target.LabelCount2 = null;
                }

                target.PlaceSubRef = source.locationSecondaryReference;
                target.PropQuantity = source.quantityReceived;
                target.PropComment = source.treatmentNote;

                // complex mappings
                target.StatusDate = new DateRange(source.statusDate, source.statusDateTo).ToString();

                // metadata
                target.RegInit = source.insertedBy;
                target.RegDate = source.insertedUTC;
                target.ModInit = source.changedBy;
                target.ModDate = source.changedUTC;
                target.UpdateKind = source.updateKind;

                this._loggingService.Info($"Finished ConvertMaterial source: {source.materialNumber}, target: {target.ItemAccNoFull}");
                return (true, null);
            }
            catch (Exception ex)
            {
                _loggingService.Error(ex,$"Error in ConvertMaterial source: {source.materialNumber}, target: {target.ItemAccNoFull}");
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Builds a new Image rather than filling an existing one. ImageID starts at -1, and
        /// objectId and itemId are copied unchanged, so the caller decides which object or item the
        /// image hangs on. The tuple's Image is null whenever the flag is false.
        /// </summary>
        public (bool, string, Image) ConvertMultimedia(Multimedia source, int? objectId, int? itemId)
        {
            try
            {
                this._loggingService.Info($"Started {nameof(ConvertMultimedia)} source: {source.multimediaUuid}");
                var image = new Image()
                {
                    ImageID = -1,
                    TaxonID = source.taxonUuid.ToInt(),
                    ObjectID = objectId,
                    ItemID = itemId,
                    ImageType = source.type,
                    StatusType = Convert.ToInt32(source.ranking),
                    ImageFull = source.content.ToArray(),
                    ImageThumb = source.thumbnail.ToArray(),
                    Origin = source.description,
                    Provider = source.creator,
                    Comment = source.notes
                };
                // Pixel and byte sizes are set only when present, so missing values leave the
                // Image's own defaults in place.
                if (source.numberOfPixels.HasValue)
                {
                    image.ImageSizePix = source.numberOfPixels.Value;
                }
                if (source.numberOfBytes.HasValue)
                {
                    image.ImageSizeByte = source.numberOfBytes.Value;
                }

                // ImageDate is left unset when the creation date is missing.
                if (source.created.HasValue)
                {
                    image.ImageDate = new StringDate(source.created.Value);
                }

                image.RegInit = source.insertedBy;
                image.RegDate = source.insertedUTC;
                image.ModInit = source.changedBy;
                image.ModDate = source.changedUTC;
                // The stored int is cast to the UpdateKind enum for the Image, whereas the other
                // targets keep the plain int.
                image.UpdateKind = (UpdateKind) source.updateKind;
                _loggingService.Info($"Finished {nameof(ConvertMultimedia)} source: {source.multimediaUuid}, target: {image.ImageID}");
                return (true,null,image);
            }
            catch (Exception e)
            {
                _loggingService.Error(e,$"Error in {nameof(ConvertMultimedia)} source: {source.multimediaUuid}");
                return (false,e.Message,null);
            }
        }

        /// <summary>
        /// Maps a ticket onto a CollEvent. The id check runs only when the ticket UUID can be
        /// turned into an int; otherwise EventID is not compared at all.
        /// </summary>
        public (bool, string) ConvertChecklist(Ticket source, CollEventApp target)
        {
            // Source: solrivo.Ticket. Target: dbo.CollEvent
            try
            {
                this._loggingService.Info("Starting ConvertChecklist source: " + source.title + ", target: " + target.EventName);

                // check if the ids match on update
                if (IntUuIdConverter.CanConvertToInt(source.ticketUuid) && IntUuIdConverter.ToInt(source.ticketUuid) != target.EventID)
                {
                    // The thrown exception is caught below, so the caller receives (false, "The
                    // checklist ids do not match.") and no fields have been changed yet.
                    throw new Exception("The checklist ids do not match.");
                }

                // immediate members
                target.EventNo = source.number ?? default(int);
                target.EventName = source.title;
                target.EventStatusDate = source.statusChangedDate.HasValue
                    ? new StringDate(source.statusChangedDate.Value).DateString
                    : null;
                target.StartDate = source.startDate.HasValue ? new StringDate(source.startDate.Value).DateString : null;
                target.EndDate = source.finishDate.HasValue ? new StringDate(source.finishDate.Value).DateString : null;
                target.EventEntryKind = source.ticketEntryType;
                target.EventTypeID = source.ticketTypeUuid.ToNullableInt();
                // A missing status falls back to recorded, whereas ConvertAssessment fails on a
                // missing status.
                target.EventStatus = source.status ?? (int) EventStatusSimple.recorded;
                target.Descr = source.description;
                target.Priority = source.priority;
                target.OwnerInit = source.assignedTo;
                target.Comment = source.notes;

                // metadata
                target.RegInit = source.insertedBy;
                target.RegDate = source.insertedUTC;
                target.ModInit = source.changedBy;
                target.ModDate = source.changedUTC;
                target.UpdateKind = source.updateKind;

                this._loggingService.Info("Finished ConvertChecklist source: " + source.title +
                                          ", target: " + target.EventName);

                return (true, null);
            }
            catch (Exception ex)
            {
                this._loggingService.Error(ex, "Error in ConvertChecklist source: " + source.title + ", target: " + target.EventName);
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// eventId, objectId and itemId are written as given, so the caller has to resolve the
        /// parent event, object and item before calling. The id check compares against
        /// EventEntryID.
        /// </summary>
        public (bool,string) ConvertChecklistEntry(TicketEntry source, CollEventEntryApp target, int eventId, int objectId, int itemId)
        {
            try
            {
                this._loggingService.Info("Starting ConvertChecklistEntry source: " + source.title + ", target: " + target.EntryName);

                // check if the ids match on update
                if (IntUuIdConverter.CanConvertToInt(source.ticketEntryUuid) && IntUuIdConverter.ToInt(source.ticketEntryUuid) != target.EventEntryID)
                {
                    throw new Exception("The checklist entry ids do not match.");
                }

                // immediate members
                target.EventID = eventId;
                // A null entry type throws here. The catch turns it into (false, message), and
                // EventID, set just before, stays written.
                target.EntryKind = source.ticketEntryType ?? throw new Exception($"Invalid {nameof(source.ticketEntryType)}: {source.ticketEntryType}");
                target.EntryName = source.title;
                target.ObjectId = objectId;
                target.ItemID = itemId;
                target.TaxonID = source.taxonUuid.ToNullableInt();
                target.PlaceID = source.collectionLocationUuid.ToNullableInt();
                target.EntryStatus = source.status;
                target.EntryInfo1 = source.subtitle;
                // Every » in the detail becomes •. A null detail stays null through the ?.
                // operator.
                target.EntryInfo2 = source.detail?.Replace("»", "•");
                target.Comment = source.notes;
                // A null sort stays null; otherwise the value is narrowed to short for SortSeq.
                target.SortSeq = source.sort == null ? (short?) null : (short) source.sort.GetValueOrDefault();
                target.EntryStatusDate = source.statusChangedDate.HasValue
                    ? new StringDate(source.statusChangedDate.Value).DateString
                    : null;

                // metadata
                target.RegInit = source.insertedBy;
                target.RegDate = source.insertedUTC;
                target.ModInit = source.changedBy;
                target.ModDate = source.changedUTC;
                target.UpdateKind = source.updateKind;

                this._loggingService.Info("Finished ConvertChecklistEntry source: " + source.title + ", target: " + target.EntryName);

                return (true,null);
            }
            catch (Exception ex)
            {
                _loggingService.Error(ex,"Error in ConvertChecklistEntry source: " + source.title + ", target: " + target.EntryName);
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Maps an assessment onto a CollEvent, the same target type as checklists. It has no
        /// entry-type field, and it requires a status.
        /// </summary>
        public (bool, string) ConvertAssessment(Assessment source, CollEventApp target)
        {
            // Source: solrivo.Assessment. Target: dbo.CollEvent
            try
            {
                this._loggingService.Info("Starting ConvertAssessment source: " + source.title + ", target: " + target.EventName);

                // check if the ids match on update
                if (IntUuIdConverter.CanConvertToInt(source.assessmentUuid) && IntUuIdConverter.ToInt(source.assessmentUuid) != target.EventID)
                {
                    // Thrown before any field is written, so a mismatched target is returned
                    // unchanged along with the failure message.
                    throw new Exception("The assessment ids do not match.");
                }

                // immediate members
                target.EventNo = source.number ?? default(int);
                target.EventName = source.title;
                target.EventStatusDate = source.statusChangedDate.HasValue
                    ? new StringDate(source.statusChangedDate.Value).DateString
                    : null;
                target.StartDate = source.startDate.HasValue ? new StringDate(source.startDate.Value).DateString : null;
                target.EndDate = source.finishDate.HasValue ? new StringDate(source.finishDate.Value).DateString : null;
                target.EventTypeID = source.assessmentTypeUuid.ToNullableInt();
                // A null status throws here and fails the conversion, leaving the fields above
                // already written.
                target.EventStatus = source.status ?? throw new Exception($"Invalid {nameof(source.status)}: {source.status}");
                target.Descr = source.description;
                target.Priority = source.priority;
                target.OwnerInit = source.assignedTo;
                target.Comment = source.notes;

                // metadata
                target.RegInit = source.insertedBy;
                target.RegDate = source.insertedUTC;
                target.ModInit = source.changedBy;
                target.ModDate = source.changedUTC;
                target.UpdateKind = source.updateKind;

                this._loggingService.Info("Finished ConvertAssessment source: " + source.title + ", target: " + target.EventName);

                return (true, null);
            }
            catch (Exception ex)
            {
                this._loggingService.Error(ex,"Error in ConvertAssessment source: " + source.title + ", target: " + target.EventName);
                return (false, ex.Message);
            }
        }

        /// <summary>
        /// Maps an assessment entry onto a CollInsp row. The id check compares against InspID, and
        /// the parent ids are taken from the caller as in ConvertChecklistEntry.
        /// </summary>
        public (bool,string) ConvertAssessmentEntry(AssessmentEntry source, CollInspApp target, int eventId, int objectId, int itemId)
        {
            // Source: solrivo.AssessmentEntry. Target: dbo.CollInsp
            try
            {
                this._loggingService.Info("Starting ConvertAssessmentEntry source: " + source.title + ", target: " + target.EntryName);

                // check if the ids match on update
                if (IntUuIdConverter.CanConvertToInt(source.assessmentEntryUuid) && IntUuIdConverter.ToInt(source.assessmentEntryUuid) != target.InspID)
                {
                    throw new Exception("The assessment entry ids do not match.");
                }

                // immediate members
                target.EventID = eventId;
                target.EntryKind = source.assessmentEntryType;
                target.EntryName = source.title;
                target.ObjectID = objectId;
                target.ItemID = itemId;
                target.InspDate = source.assessmentDate.HasValue ? new StringDate(source.assessmentDate.Value).DateString : null;
                target.EntryStatusDate = source.statusChangedDate.HasValue
                    ? new StringDate(source.statusChangedDate.Value).DateString
                    : null;
                // As with assessments, a null status fails the whole entry rather than falling
                // back to a default.
                target.EntryStatus = source.status ?? throw new Exception($"Invalid {nameof(source.status)}: {source.status}");
                target.EntryInfo1 = source.assessedAsScientificName;
                // Every » in the location text becomes •; a null location stays null.
                target.EntryInfo2 = source.assessedInCollectionLocation?.Replace("»", "•");
                target.OverallCondID = source.retentionCategoryUuid.ToNullableInt();
                target.OverallValueID = source.amenityClassUuid.ToNullableInt();
                target.AgeClassID = source.ageClassUuid.ToNullableInt();
                target.LifeTimeID = source.safeUsefulLifeExpectancyUuid.ToNullableInt();
                target.PhysCond = source.physicalConditionUuid.ToNullableInt();
                target.StructCond = source.structuralConditionUuid.ToNullableInt();
                // The pipe-separated UUID list is rewritten as a pipe-separated list of int ids. A
                // piece that isn't a valid UUID throws, and that fails the whole entry.
                target.WorkTypeIDs = ConvertWorkRecommendationUuids(source.workRecommendationUuids);
                target.WorkPriority = source.workPriority;
                target.Management = source.workDescription;
                target.SafetyRisk = source.failureRiskPotentialUuid.ToNullableInt();
                target.RiskOfDamage = source.damageRiskPotentialUuid.ToNullableInt();
                target.RiskTargetOccupancy = source.riskOccupancyFrequencyUuid.ToNullableInt();
                target.RiskComment = source.riskNotes;
                target.RootDamage = source.rootDamageExtentUuid.ToNullableInt();
                target.StemDamage = source.stemDamageExtentUuid.ToNullableInt();
                target.BranchDamage = source.branchDamageExtentUuid.ToNullableInt();
                target.DecayDamage = source.decayDamageExtentUuid.ToNullableInt();
                target.DiseaseDamage = source.diseaseDamageExtentUuid.ToNullableInt();
                target.PestDamage = source.pestDamageExtentUuid.ToNullableInt();
                target.PestDamage = source.pestDamageExtentUuid.ToNullableInt();
                target.Height = source.height;
                target.Trunks = source.numberOfTrunks;
                target.StemDiam = source.diameter;
                target.StemGirth = source.girth;
                target.CrownN = source.crownSizeNorth;
                target.CrownS = source.crownSizeSouth;
                target.CrownE = source.crownSizeEast;
                target.CrownW = source.crownSizeWest;
                target.Comment = source.notes;

                // metadata
                target.RegInit = source.insertedBy;
                target.RegDate = source.insertedUTC;
                target.ModInit = source.changedBy;
                target.ModDate = source.changedUTC;
                target.UpdateKind = source.updateKind;

                this._loggingService.Info("Finished ConvertAssessmentEntry source: " + source.title + ", target: " + target.EntryName);

                return (true,null);
            }
            catch (Exception ex)
            {
                _loggingService.Error(ex,"Error in ConvertAssessmentEntry source: " + source.title + ", target: " + target.EntryName);
                return (false, ex.Message);
            }
        }

        // helper
        private string ConvertWorkRecommendationUuids(string workTypeIDs)
        {
            // Null passes through as null, but an empty string yields "||", since no pieces remain
            // to join.
            if (workTypeIDs == null)
            {
                return null;
            }
            var separators = "|".ToCharArray();
            var cleanedWorkTypeIds = workTypeIDs.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            // Select is lazy, so a piece that isn't a valid GUID only throws a FormatException
            // once string.Join enumerates the sequence.
            var converted = cleanedWorkTypeIds.Select(t => new Guid(t).ToInt());
            var sb = new StringBuilder();
            sb.Append("|");
            sb.Append(string.Join("|", converted));
            sb.Append("|");
            return sb.ToString();
        }

        /// <summary>
        /// Maps a condition code to the new enum by name, ignoring case; an empty value or an
        /// unknown name gives null. Enum.TryParse also accepts a numeric string, such as "3", and
        /// returns that number.
        /// </summary>
        private int? ToConditionType(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            // it's ok if the mapping fails for custom value as per design.
            if (Enum.TryParse<ItemConditionTypeNew>(value, true, out var type))
            {
                return (int?) type;
            }
            return null;
        }

        /// <summary>
        /// Follows the same rules as ToConditionType but parses against the old enum, so a name
        /// present only in the new enum gives null here.
        /// </summary>
        private int? ToConditionTypeOld(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            if (Enum.TryParse<ItemConditionTypeOld>(value, true, out var type))
            {
                return (int?)type;
            }
            return null;
        }

        /// <summary>
        /// Runs a linear search over the cached code lists, matching both the code-list type and
        /// the exact, case-sensitive code value. With duplicate pairs, the first row in load order
        /// wins, and a null codeValue matches only rows whose CodeValue is null.
        /// </summary>
        private int? GetIdSafe(string codeValue, CodeListType type)
        {
            var code = this._codeLists
                .FirstOrDefault(c => c.CodeListTypeID == (int) type && c.CodeValue == codeValue);

            return code?.CodeID;
        }
    }


}
