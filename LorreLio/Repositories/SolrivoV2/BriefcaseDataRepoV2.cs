/*
 * Builds a SQLite briefcase database from an in-memory BriefcaseData snapshot. It reads the
 * snapshot's core and collection lists and inserts one mapped row per source record. Most keys are
 * derived from integer ids through IntUuIdConverter.ToUuId, so rows written by different methods
 * link up through the same numbers. The constructor first appends condition codes to the shared
 * code list, then opens the connection that every method writes through. CreateBriefcaseDatabase
 * runs the whole build inside one transaction, writing reference tables before accessions,
 * materials, images, tickets and assessments. It can pass an Anonymizer that replaces names,
 * initials and free-text notes, and on failure it logs, keeps the exception in LastException and
 * rolls back instead of rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;
using TellaZo.DataLayer2.Helpers;
using TellaZo.DataLayer2.Model;
using TellaZo.DataLayer2.Utils;
using Newtonsoft.Json;
using ServiceStack.OrmLite;

namespace LorreLio.Repositories.SolrivoV2
{
	/// <summary>
	/// Holds one open connection from construction until Dispose; no method reopens it, so the
	/// instance cannot be reused once disposed.
	/// </summary>
	public class BriefcaseDataRepoV2 : IDisposable
	{
		/// <summary>
		/// Set to the exception caught by CreateBriefcaseDatabase when the build fails, and cleared
		/// to null at the start of CreateAccessions; failures in the build are not rethrown, so
		/// callers check this after the call returns.
		/// </summary>
		public System.Exception LastException { get; private set; }
		/// <summary>
		/// Source snapshot read by every Create method; the constructor extends its code list in
		/// place, so the caller's object is changed too.
		/// </summary>
		private readonly BriefcaseData _serverData;
		/// <summary>
		/// Set to null by Dispose; after that any Create method fails with a null reference.
		/// </summary>
		private IDbConnection _db;

		/// <summary>
		/// Code-list type id stamped on the six condition entries appended by
		/// AddConditionCodesToCodeList, so those entries can be selected by this type.
		/// </summary>
		private const int ConditionCodeListType = 65536;

		/// <summary>
		/// AddConditionCodesToCodeList runs before the connection is opened, so a snapshot with an
		/// empty code list throws here and no connection is left open.
		/// </summary>
		public BriefcaseDataRepoV2(string sqliteDbPath, BriefcaseData serverData)
		{
			_serverData = serverData;

			AddConditionCodesToCodeList();

			// Open the dbName-file
			_db = new System.Data.SQLite.SQLiteConnection("Data Source=" + sqliteDbPath + ";Version=3;");
			_db.Open();
		}

		/// <summary>
		/// Safe to call more than once: after the first call the field is null and later calls
		/// return at once.
		/// </summary>
		public void Dispose()
		{
			if (_db == null)
			{
				return;
			}

			if (_db.State != ConnectionState.Closed)
			{
				_db.Close();
			}

			_db = null;
		}

		/// <summary>
		/// Build order matters: the owner comes first because the site needs its uuid, the site
		/// precedes everything keyed by collectionSiteUuid or collectionId, and people precede user
		/// roles, which look people up by initials. logAction is called after each step and with
		/// the exception message on failure, so it must not be null.
		/// </summary>
		public void CreateBriefcaseDatabase(string dbVersion, bool isPublicData, Action<string> logAction)
		{
			// One transaction covers every insert, so a failure in any step rolls back all earlier
			// steps and no partial database is committed.
			var transaction = _db.BeginTransaction();

			try
			{
				// A null Anonymizer means real data; when one is set, each method asks it for a
				// fresh value per anonymized field.
				Anonymizer anon = null;
				if (isPublicData)
				{
					anon = new Anonymizer();
				}

				var collectionOwner = CreateCollectionOwner();
				logAction("CreateCollectionOwner done.");

				var collectionSite = CreateCollectionSite(collectionOwner.ownerUuid);
				logAction("CreateCollectionSite done.");

				CreateLocations(collectionSite.collectionSiteUuid);
				logAction("CreateLocations done.");
				CreateFeaturesAndFeatureTypes(collectionSite.collectionSiteUuid);
				logAction("CreateFeaturesAndFeatureTypes done.");
				CreateAccessRoles();
				logAction("CreateAccessRoles done.");
				var people = CreatePeople(anon);
				logAction("CreatePeople done.");
				CreateUserRoles(collectionSite.collectionSiteUuid, collectionSite.collectionId, people);
				logAction("CreateUserRoles done.");
				CreateScientificNameAcceptedApp();
				logAction("CreateScientificNameAcceptedApp done.");
				CreateMaterialGroups();
				logAction("CreateMaterialGroups done.");
				CreateMaterialStatusTypes();
				logAction("CreateMaterialStatusTypes done.");
				CreateMaterialLabelTypes();
				logAction("CreateMaterialLabelTypes done.");
				CreateMaterialLabelStatus();
				logAction("CreateMaterialLabelStatus done.");
				CreateStaffTeams();
				logAction("CreateStaffTeams done.");
				CreateSignificanceRanks();
				logAction("CreateSignificanceRanks done.");
				CreateTaxonomicGroup();
				logAction("CreateTaxonomicGroup done.");
				CreateLists();
				logAction("CreateLists done.");
				CreateSelfPopLists();
				logAction("CreateSelfPopLists done.");
				CreateCountries();
				logAction("CreateCountries done.");
				// createChildren is true, so each accession's materials are written in the same
				// pass, and the same Anonymizer applies to them.
				CreateAccessions(collectionSite.collectionSiteUuid, true, dbVersion, anon);
				logAction("CreateAccessions done.");
				CreateMultimedia(anon);
				logAction("CreateMultimedia done.");
				CreateTicketsAndEntries(collectionSite.collectionSiteUuid, anon);
				logAction("CreateTicketsAndEntries done.");
				CreateAssessmentsAndEntries(collectionSite.collectionSiteUuid, anon);
				logAction("CreateAssessmentsAndEntries done.");
				CreateAssessmentLists();
				logAction("CreateAssessmentLists done.");

				transaction.Commit(); // Commit all data

				// VACUUM runs after the commit because SQLite does not allow it inside a
				// transaction; it rebuilds the file to compact it after the bulk inserts.
				_db.ExecuteSql("VACUUM");
			}
			catch (System.Exception e)
			{
				// The error is logged and stored, not rethrown, so callers learn of a failure only
				// through LastException or the log.
				logAction(e.Message);
				LastException = e;
				transaction.Rollback();
			}
		}

		/// <summary>
		/// Flattens seven self-populating dropdown lists from the collection data into one table
		/// with a single running id.
		/// </summary>
		private void CreateSelfPopLists()
		{
			// Copies only the column name and dropdown value; ids and renamed columns are set
			// afterwards.
			void AddToList(List<SelfPopList> selfPopLists, List<SelfPopListV2> selfPopListV2S)
			{
				selfPopListV2S.AddRange(selfPopLists.Select(sl => new SelfPopListV2()
				{
					columnName = sl.ColumnName, dropDownValue = sl.DropDownValue,
				}));
			}

			var list = new List<SelfPopListV2>();
			AddToList(_serverData.CollectionData.LocationRefs, list);
			AddToList(_serverData.CollectionData.LocationSubRefs, list);
			AddToList(_serverData.CollectionData.Propagules, list);
			AddToList(_serverData.CollectionData.Treatments, list);
			AddToList(_serverData.CollectionData.Environments, list);
			AddToList(_serverData.CollectionData.Mediums, list);
			AddToList(_serverData.CollectionData.Containers, list);

			// Ids start at 1 and follow the order the lists were appended, location refs first and
			// containers last: with three location refs, they get 1 to 3 and the first location
			// sub-ref gets 4.
			var serial = 1;
			foreach (var sl in list)
			{
				sl.selfPopId = serial;
				// Renames source column names to the material field names used on
				// AccessionMaterialApp, for example PropMedium becomes medium; any name not listed
				// is stored unchanged.
				switch (sl.columnName)
				{
					case "PlaceRef":
						sl.columnName = "locationReference";
						break;
					case "PlaceSubRef":
						sl.columnName = "locationSecondaryReference";
						break;
					case "PropEnvironment":
						sl.columnName = "environment";
						break;
					case "PropMedium":
						sl.columnName = "medium";
						break;
					case "PropMaterial":
						sl.columnName = "propagule";
						break;
					case "PropContainer":
						sl.columnName = "containerType";
						break;
					case "PropTreatment":
						sl.columnName = "treatment";
						break;
				}

				_db.Insert(sl);
				serial++;
			}
		}

		/// <summary>
		/// Copies each country field for field; unlike most tables here, no uuid is derived from a
		/// source id.
		/// </summary>
		private void CreateCountries()
		{
			foreach (var c in _serverData.CoreData.Countries)
			{
				var country = new TellaZo.DataLayer2.Model.Country
				{
					countryCode = c.CountryCode,
					countryCodeISO2 = c.CountryCode2,
					countryCodeISONum =  c.CountryNo,
					continent = c.ContinentID,
					name = c.CountryName,
				};

				_db.Insert(country);
			}
		}

		/// <summary>
		/// Returns the inserted people so CreateUserRoles can match role initials against them.
		/// With an Anonymizer, each source person is replaced by a mock one and the source values
		/// are not read at all; a mock whose initials were already used is skipped, so the result
		/// can be shorter than the source list.
		/// </summary>
		private List<Person> CreatePeople(Anonymizer anon)
		{
			var people = new List<Person>();

			foreach (var p in _serverData.CoreData.CodeTablesData.Personnels)
			{
				if (anon == null)
				{
					// Real data: the source person is copied with a new random uuid, so uuids
					// differ on every build and links to people go only through the returned list.
					var person = new Person()
					{
						personUuid = Guid.NewGuid(),
						initials = p.PersInit,
						username = p.LogonInit,
						firstName = p.FirstName,
						lastName = p.LastName,
						fullName = p.FullName,
						emailWork = p.EMail
					};
					people.Add(person);
					_db.Insert(person);
				}
				else
				{
					// GetPerson is called once per source person, whether or not the mock is kept;
					// username is set to the mock initials as well.
					var mock = anon.GetPerson();

					// Not duplicates in mock anonymization
					if (!people.Any(x => x.initials == mock.Init))
					{
						var person = new Person()
						{
							personUuid = Guid.NewGuid(),
							initials = mock.Init,
							username = mock.Init,
							firstName = mock.Firstname,
							lastName = mock.Lastname,
							fullName = mock.FullName,
							emailWork = mock.EMail
						};
						people.Add(person);
						_db.Insert(person);
					}
				}
			}

			return people;
		}

		/// <summary>
		/// Role uuids come from cumulative bit values, and CreateUserRoles converts each role's
		/// AccLevel number the same way, so a level of 3 gives ToUuId(3), the Update role here.
		/// </summary>
		private void CreateAccessRoles()
		{
			_db.Insert(new AccessRole()
			{
				accessRoleUuid = IntUuIdConverter.ToUuId(0),
				accessRoleName = "None"
			});

			_db.Insert(new AccessRole()
			{
				accessRoleUuid = IntUuIdConverter.ToUuId(1), // 0x01
				accessRoleName = "View"
			});

			_db.Insert(new AccessRole()
			{
				accessRoleUuid = IntUuIdConverter.ToUuId(3), // 0x01+0x02
				accessRoleName = "Update"
			});

			_db.Insert(new AccessRole()
			{
				accessRoleUuid = IntUuIdConverter.ToUuId(7), // 0x01+0x02+0x04
				accessRoleName = "Delete"
			});

			_db.Insert(new AccessRole()
			{
				accessRoleUuid = IntUuIdConverter.ToUuId(15), // 0x01+0x02+0x04+0x08
				accessRoleName = "Admin"
			});
		}

		private void CreateUserRoles(Guid siteCollectionSiteUuid, string siteCollectionId, List<Person> people)
		{
			// Only roles whose CollID equals the site's collection id are copied; collectionId is
			// CollID.ToString(), so Convert.ToInt32 turns it back into the same number. When no
			// person has the role's initials, which can happen after anonymization gave people
			// mock initials, the role is stored with IntUuIdConverter.ZeroGuid as its person. Each
			// role writes two rows, one per role table.
			foreach (var role in _serverData.CoreData.UserRoleAuths.Where(u => u.CollID == Convert.ToInt32(siteCollectionId)))
			{
				// Note that a role could be assigned to null-person
				var person = people.FirstOrDefault(p => p.initials == role.PersInit);

				// OLD
				var userAccRole = new UserAccessRole()
				{
					userAccessRoleUuid = Guid.NewGuid(),
					collectionSiteUuid = siteCollectionSiteUuid,
					personUuid = person?.personUuid ?? IntUuIdConverter.ZeroGuid,
					accessRoleUuid = IntUuIdConverter.ToUuId((int)role.AccLevel),
					activeFromUTC = role.ValidFrom,
					activeToUTC = role.ValidTo,
				};
				_db.Insert(userAccRole);

				// NEW
				var userRoleV2 = new UserRoleAuthV2
				{
					userRoleUuid = Guid.NewGuid(),
					personUuid = person?.personUuid ?? IntUuIdConverter.ZeroGuid,
					collectionSiteUuid = IntUuIdConverter.ToUuId(role.CollID),
					module = (TellaZo.DataLayer2.SysModule)role.Module,
					accessLevel = (TellaZo.DataLayer2.AccessLevel)role.AccLevel,
					validFrom = role.ValidFrom, 
					validTo = role.ValidTo,
				};
				// Here the site uuid is derived from role.CollID, which the filter made equal to
				// the site's CollID, so both rows point at the same site.
				_db.Insert(userRoleV2);
			}
		}

		/// <summary>
		/// Copies five assessment code lists into their tables with uuids from CodeID, then writes
		/// fixed rows for condition, risk potential, damage extent and occupancy frequency. The
		/// fixed rows use uuids from small integers because assessment entries link to them by
		/// casting their enum fields to int: an entry whose SafetyRisk casts to 2 points at
		/// ToUuId(2), the Medium risk row.
		/// </summary>
		private void CreateAssessmentLists()
		{
			foreach (var list in _serverData.CoreData.CodeTablesData.CodeLists
				.Where(c => c.CodeListTypeID == (int) CodeListType.InspCond))
			{
				var rc = new RetentionCategory
				{
					retentionCategoryUuid = IntUuIdConverter.ToUuId(list.CodeID),
					shortCode = list.Codevalue,
					name = list.CodeName,
				};
				_db.Insert(rc);
			}

			foreach (var list in _serverData.CoreData.CodeTablesData.CodeLists
				.Where(c => c.CodeListTypeID == (int) CodeListType.InspValue))
			{
				var ac = new AmenityClass
				{
					amenityClassUuid = IntUuIdConverter.ToUuId(list.CodeID),
					shortCode = list.Codevalue,
					name = list.CodeName,
				};
				_db.Insert(ac);
			}

			foreach (var list in _serverData.CoreData.CodeTablesData.CodeLists
				.Where(c => c.CodeListTypeID == (int) CodeListType.InspAgeClass))
			{
				var ac = new AgeClass
				{
					ageClassUuid = IntUuIdConverter.ToUuId(list.CodeID),
					shortCode = list.Codevalue,
					name = list.CodeName,
				};
				_db.Insert(ac);
			}


			foreach (var list in _serverData.CoreData.CodeTablesData.CodeLists
				.Where(c => c.CodeListTypeID == (int) CodeListType.InspLifeExp))
			{
				var ac = new UsefulLifeExpectancy
				{
					usefulLifeExpectancyUuid = IntUuIdConverter.ToUuId(list.CodeID),
					shortCode = list.Codevalue,
					name = list.CodeName,
				};
				_db.Insert(ac);
			}

			foreach (var list in _serverData.CoreData.CodeTablesData.CodeLists
				.Where(c => c.CodeListTypeID == (int) CodeListType.InspWorkType))
			{
				var ac = new AssessmentWorkType
				{
					workTypeUuid = IntUuIdConverter.ToUuId(list.CodeID),
					shortCode = list.Codevalue,
					name = list.CodeName,
				};
				_db.Insert(ac);
			}

			// and any missing tables

			var ss = new AssessmentCondition
			{
				assessmentConditionUuid = IntUuIdConverter.ToUuId(1),
				name = "Poor",
				shortCode = "P"
			};
			_db.Insert(ss);

			ss = new AssessmentCondition
			{
				assessmentConditionUuid = IntUuIdConverter.ToUuId(2),
				name = "Fair",
				shortCode = "F"
			};
			_db.Insert(ss);

			ss = new AssessmentCondition
			{
				assessmentConditionUuid = IntUuIdConverter.ToUuId(3),
				name = "Good",
				shortCode = "G"
			};
			_db.Insert(ss);

			var rp = new RiskPotential
			{
				riskPotentialUuid = IntUuIdConverter.ToUuId(0),
				name = "None",
				score = 0,
				shortCode = "N"
			};
			_db.Insert(rp);

			rp = new RiskPotential
			{
				riskPotentialUuid = IntUuIdConverter.ToUuId(1),
				name = "Low",
				score = 1,
				shortCode = "L"
			};
			_db.Insert(rp);

			rp = new RiskPotential
			{
				riskPotentialUuid = IntUuIdConverter.ToUuId(2),
				name = "Medium",
				score = 2,
				shortCode = "M"
			};
			_db.Insert(rp);

			rp = new RiskPotential
			{
				riskPotentialUuid = IntUuIdConverter.ToUuId(3),
				name = "High",
				score = 3,
				shortCode = "H"
			};
			_db.Insert(rp);

			rp = new RiskPotential
			{
				riskPotentialUuid = IntUuIdConverter.ToUuId(4),
				name = "Serious",
				score = 4,
				shortCode = "S"
			};
			_db.Insert(rp);

			var de = new DamageExtent()
			{
				damageExtentUuid = IntUuIdConverter.ToUuId(0),
				name = "None",
				shortCode = "N",
			};
			_db.Insert(de);

			de = new DamageExtent()
			{
				damageExtentUuid = IntUuIdConverter.ToUuId(1),
				name = "Low",
				shortCode = "L",
			};
			_db.Insert(de);

			de = new DamageExtent()
			{
				damageExtentUuid = IntUuIdConverter.ToUuId(2),
				name = "Medium",
				shortCode = "M",
			};
			_db.Insert(de);

			de = new DamageExtent()
			{
				damageExtentUuid = IntUuIdConverter.ToUuId(3),
				name = "High",
				shortCode = "H",
			};
			_db.Insert(de);

			de = new DamageExtent()
			{
				damageExtentUuid = IntUuIdConverter.ToUuId(4),
				name = "Serious",
				shortCode = "S",
			};
			_db.Insert(de);

			var of = new OccupancyFrequency()
			{
				name = "None",
				shortCode = "N",
				occupancyFrequencyUuid = IntUuIdConverter.ToUuId(0),
				score = 0,
			};
			_db.Insert(of);

			of = new OccupancyFrequency()
			{
				name = "Intermittent",
				shortCode = "I",
				occupancyFrequencyUuid = IntUuIdConverter.ToUuId(1),
				score = 1,

			};
			_db.Insert(of);

			of = new OccupancyFrequency()
			{
				name = "Frequent",
				shortCode = "F",
				occupancyFrequencyUuid = IntUuIdConverter.ToUuId(2),
				score = 2,

			};
			_db.Insert(of);

			of = new OccupancyFrequency()
			{
				name = "Constant",
				shortCode = "C",
				occupancyFrequencyUuid = IntUuIdConverter.ToUuId(3),
				score = 3,

			};
			_db.Insert(of);
		}

		/// <summary>
		/// Turns a pipe-separated list of work type ids into the same format holding uuids: |3|5|
		/// splits into 3 and 5, each becomes ToUuId of that number, and the result has a pipe
		/// before the first uuid, between them and after the last. Null gives null, an empty string
		/// gives two pipes, and a non-numeric part makes Convert.ToInt32 throw, which aborts the
		/// whole build.
		/// </summary>
		string ConvertWorkTypes(string workTypeIDs)
		{
			if (workTypeIDs == null)
			{
				return null;
			}

			var ids = workTypeIDs.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
				.Select(ob => Convert.ToInt32(ob)).Select(IntUuIdConverter.ToUuId);

			var str = "|" + string.Join("|", ids) + "|";

			return str;
		}

		/// <summary>
		/// Writes every Assessment-kind event and its entries. Event, entry, accession, material
		/// and list ids are converted with the same ToUuId mapping used when those rows were
		/// written, so entries link to rows inserted earlier in the build.
		/// </summary>
		private void CreateAssessmentsAndEntries(Guid collectionSiteUuid, Anonymizer anon)
		{
			foreach (var ce in _serverData.CollectionData.CollEvents.Where(e => e.EventKind == EventKind.Assessment))
			{
				var e = new Assessment()
				{
					assessmentUuid = IntUuIdConverter.ToUuId(ce.EventID),
					collectionSiteUuid = collectionSiteUuid,
					number = ce.EventNo,
					title = ce.EventName,
					statusChangedDate = new StringDate(ce.EventStatusDate).Date,
					startDate = new StringDate(ce.StartDate).Date,
					finishDate = new StringDate(ce.EndDate).Date,
					assessmentTypeUuid = IntUuIdConverter.ToUuId(ce.EventTypeID),
					assessmentEntryType = (int)ce.EventEntryKind,
					status = (int)ce.EventStatus,
					priority = (int?)ce.Priority,
					description = ce.Descr,
					// anon handled
					assignedTo = anon == null ? ce.OwnerInit : anon.GetInit(),
					notes = anon == null ? ce.Comment : anon.GetComment(),
					// copied blindly
					insertedBy = ce.RegInit,
					insertedUTC = ce.RegDate,
					changedBy = ce.ModInit,
					changedUTC = ce.ModDate,
					// not available serverside
					updateKind = (int)TellaZo.DataLayer2.Model.CollectionUpdateKind.Create, // 0 
				};

				_db.Insert(e);

				// Null entries are skipped.
				foreach (var i in ce.InspEntries.Where(i => i != null))
				{
					var ae = new AssessmentEntry()
					{
						assessmentEntryUuid = IntUuIdConverter.ToUuId(i.InspID),
						assessmentUuid = IntUuIdConverter.ToUuId(i.EventID),
						assessmentEntryType = (int)i.EntryKind,
						title = i.EntryName,
						accessionUuid = IntUuIdConverter.ToUuId(i.ObjectID),
						materialUuid = IntUuIdConverter.ToUuId(i.ItemID),
						status = (int)i.EntryStatus,
						physicalConditionUuid = IntUuIdConverter.ToUuId((int?)i.PhysCond),
						assessedAsScientificName = i.EntryInfo1,
						assessedInCollectionLocation = i.EntryInfo2.ReplacePathDivider(),
						retentionCategoryUuid = IntUuIdConverter.ToUuId(i.OverallCondID),
						amenityClassUuid = IntUuIdConverter.ToUuId(i.OverallValueID),
						structuralConditionUuid = IntUuIdConverter.ToUuId((int?)i.StructCond),
						ageClassUuid = IntUuIdConverter.ToUuId(i.AgeClassID),
						safeUsefulLifeExpectancyUuid = IntUuIdConverter.ToUuId(i.LifeTimeID),
						workRecommendationUuids = ConvertWorkTypes(i.WorkTypeIDs),
						workPriority = (int?)i.WorkPriority,
						workDescription = i.Management,
						failureRiskPotentialUuid = IntUuIdConverter.ToUuId((int?)i.SafetyRisk),
						damageRiskPotentialUuid = IntUuIdConverter.ToUuId((int?)i.RiskOfDamage),
						riskOccupancyFrequencyUuid = IntUuIdConverter.ToUuId((int?)i.RiskTargetOccupancy),
						riskScore = i.RiskScore,
						// anon handled
						riskNotes = anon == null ? i.RiskComment : anon.GetComment(),
						rootDamageExtentUuid = IntUuIdConverter.ToUuId((int?)i.RootDamage),
						stemDamageExtentUuid = IntUuIdConverter.ToUuId((int?)i.StemDamage),
						branchDamageExtentUuid = IntUuIdConverter.ToUuId((int?)i.BranchDamage),
						decayDamageExtentUuid = IntUuIdConverter.ToUuId((int?)i.DecayDamage),
						diseaseDamageExtentUuid = IntUuIdConverter.ToUuId((int?)i.DiseaseDamage),
						pestDamageExtentUuid = IntUuIdConverter.ToUuId((int?)i.PestDamage),
						height = i.Height,
						numberOfTrunks = i.Trunks,
						diameter = i.StemDiam,
						girth = i.StemGirth,
						crownSize = i.CrownN + i.CrownS + i.CrownE + i.CrownW,
						crownSizeNorth = i.CrownN,
						crownSizeSouth = i.CrownS,
						crownSizeEast = i.CrownE,
						crownSizeWest = i.CrownW,
						// anon handled
						notes = anon == null ? i.Comment : anon.GetComment(),
						sort = (int?)i.Sortseq,
						// copied blindly
						insertedBy = i.RegInit,
						insertedUTC = i.RegDate,
						changedBy = i.ModInit,
						changedUTC = i.ModDate,
						// not available serverside
						updateKind = (int)TellaZo.DataLayer2.Model.CollectionUpdateKind.Create, // 0 
					};
					// Each entry's status date is taken from the parent event's status date, not
					// from the entry; when parsing fails, the field stays unset.
					DateRange dr;
					if (DateRange.TryParse(ce.EventStatusDate, out dr))
					{
						ae.statusChangedDate = dr.StartDate;
					}

					// InspDate is passed as both start and end of the range, so the entry's date
					// span comes from that one value alone.
					if (DateRange.TryParse(i.InspDate, i.InspDate, out dr))
					{
						ae.assessmentDate = dr.StartDate;
						ae.assessmentDateTo = dr.EndDate;
					}

					_db.Insert(ae);
				}
			}
		}

		/// <summary>
		/// Writes every Ticket-kind event and its entries. Ticket dates are parsed with DateRange,
		/// so an unparsable start, end or status date leaves that field unset instead of failing.
		/// </summary>
		private void CreateTicketsAndEntries(Guid collectionSiteUuid, Anonymizer anon)
		{
			foreach (var ce in _serverData.CollectionData.CollEvents.Where(e => e.EventKind == EventKind.Ticket))
			{
				var e = new Ticket()
				{
					ticketUuid = IntUuIdConverter.ToUuId(ce.EventID),
					collectionSiteUuid = collectionSiteUuid,
					number = ce.EventNo,
					title = ce.EventName,
					ticketTypeUuid = IntUuIdConverter.ToUuId(ce.EventTypeID),
					ticketEntryType = (int)ce.EventEntryKind,
					status = (int?)ce.EventStatus,
					priority = (int?)ce.Priority,
					description = ce.Descr,
					// anon handled
					assignedTo = anon == null ? ce.OwnerInit : anon.GetInit(),
					notes = anon == null ? ce.Comment : anon.GetComment(),
					// copied blindly
					insertedBy = ce.RegInit,
					insertedUTC = ce.RegDate,
					changedBy = ce.ModInit,
					changedUTC = ce.ModDate,
					// not available serverside
					updateKind = (int)TellaZo.DataLayer2.Model.CollectionUpdateKind.Create, // 0 
				};

				DateRange dr;
				if (DateRange.TryParse(ce.EventStatusDate, out dr))
				{
					e.statusChangedDate = dr.StartDate;
				}

				// Start and end are parsed as a pair, and both fields are set only when the pair
				// parses.
				if (DateRange.TryParse(ce.StartDate, ce.EndDate, out dr))
				{
					e.startDate = dr.StartDate;
					e.finishDate = dr.EndDate;
				}

				_db.Insert(e);

				foreach (var t in ce.EventEntries)
				{
					var te = new TicketEntry()
					{
						ticketEntryUuid = IntUuIdConverter.ToUuId(t.EventEntryID),
						ticketUuid = IntUuIdConverter.ToUuId(t.EventID),
						ticketEntryType = (int?)t.EntryKind,
						title = t.EntryName,
						accessionUuid = IntUuIdConverter.ToUuId(t.ObjectId),
						materialUuid = IntUuIdConverter.ToUuId(t.ItemID),
						taxonUuid = IntUuIdConverter.ToUuId(t.TaxonID),
						collectionLocationUuid = IntUuIdConverter.ToUuId(t.PlaceID),
						status = (int?)t.EntryStatus,
						subtitle = t.EntryInfo1,
						detail = t.EntryInfo2?.ReplacePathDivider(),
						// anon handled
						notes = anon == null ? t.Comment : anon.GetComment(),
						sort = t.SortSeq,
						// copied blindly
						insertedBy = t.RegInit,
						insertedUTC = t.RegDate,
						changedBy = t.ModInit,
						changedUTC = t.ModDate,
						// not available serverside
						updateKind = (int)TellaZo.DataLayer2.Model.CollectionUpdateKind.Create, // 0 
					};

					// Ticket entries take their status date from their own EntryStatusDate, unlike
					// assessment entries.
					if (DateRange.TryParse(t.EntryStatusDate, out dr))
					{
						te.statusChangedDate = dr.StartDate;
					}

					_db.Insert(te);
				}
			}
		}

		/// <summary>
		/// Each list is inserted in SortSeq order. The first four tables are keyed by the code
		/// value itself, the rest by a uuid from CodeID, which matches how accessions refer to
		/// them: GetCodeSafe for the code-keyed ones and ToUuId for the others.
		/// </summary>
		private void CreateLists()
		{
			foreach (var list in _serverData.CoreData.CodeTablesData.CodeLists.Where(c => c.CodeListTypeID == (int) CodeListType.Provenance).OrderBy(c => c.SortSeq))
			{
				var pc = new ProvenanceCategory
				{
					provenanceCategoryCode = list.Codevalue,
					name = list.CodeName,
					isDefault = list.IsDefault
				};
				_db.Insert(pc);
			}

			foreach (var list in _serverData.CoreData.CodeTablesData.CodeLists.Where(c => c.CodeListTypeID == (int) CodeListType.Sex).OrderBy(c => c.SortSeq))
			{
				var s = new Sex
				{
					sexCode = list.Codevalue,
					name = list.CodeName,
				};
				_db.Insert(s);
			}

			foreach (var list in _serverData.CoreData.CodeTablesData.CodeLists.Where(c => c.CodeListTypeID == (int) CodeListType.DetType).OrderBy(c => c.SortSeq))
			{
				var iq = new IdentificationQualifier
				{
					identificationQualifierCode = list.Codevalue,
					name = list.CodeName,
				};
				_db.Insert(iq);
			}

			foreach (var list in _serverData.CoreData.CodeTablesData.CodeLists.Where(c => c.CodeListTypeID == (int) CodeListType.DetLevel).OrderBy(c => c.SortSeq))
			{
				var ivs = new IdentificationVerificationStatus
				{
					identificationVerificationStatusCode = list.Codevalue,
					name = list.CodeName
				};
				_db.Insert(ivs);
			}

			foreach (var list in _serverData.CoreData.CodeTablesData.CodeLists.Where(c => c.CodeListTypeID == (int) CodeListType.LifeStage).OrderBy(c => c.SortSeq))
			{
				var ls = new LifeStage
				{
					lifeStageUuid = IntUuIdConverter.ToUuId(list.CodeID),
					shortCode = list.Codevalue,
					name = list.CodeName,
				};
				_db.Insert(ls);
			}

			foreach (var list in _serverData.CoreData.CodeTablesData.CodeLists.Where(c => c.CodeListTypeID == (int) CodeListType.PropHist).OrderBy(c => c.SortSeq))
			{
				var ph = new PropagationHistory
				{
					propagationHistoryUuid = IntUuIdConverter.ToUuId(list.CodeID),
					shortCode = list.Codevalue,
					name = list.CodeName,
				};
				_db.Insert(ph);
			}

			foreach (var list in _serverData.CoreData.CodeTablesData.CodeLists.Where(c => c.CodeListTypeID == (int) CodeListType.MaterialType).OrderBy(c => c.SortSeq))
			{
				var ct = new AccessionMaterialType
				{
					accessionMaterialTypeUuid = IntUuIdConverter.ToUuId(list.CodeID),
					shortCode = list.Codevalue,
					name = list.CodeName,
				};
				_db.Insert(ct);
			}

			foreach (var list in _serverData.CoreData.CodeTablesData.CodeLists.Where(c => c.CodeListTypeID == (int) CodeListType.TaskType).OrderBy(c => c.SortSeq))
			{
				var t = new TicketType
				{
					ticketTypeUuid = IntUuIdConverter.ToUuId(list.CodeID),
					shortCode = list.Codevalue,
					name = list.CodeName,
				};
				_db.Insert(t);
			}
		}

		private void CreateTaxonomicGroup()
		{
			// Only genus and family rank ids are mapped; any other rank id stores a null rank
			// code.
			string ConvertRankId(int taxGroupRankId)
			{
				switch (taxGroupRankId)
				{
					case Constants.TaxGroupGenusRankID:
						return TaxonomicGroup.Genus;
					case Constants.TaxGroupFamilyRankID:
						return TaxonomicGroup.Family;
					default:
						return null;
				}
			}

			// Group and parent uuids both come from GroupID values, so the parent links rebuild
			// the same tree as the source.
			foreach (var t in _serverData.CoreData.CodeTablesData.TaxGroups)
			{
				var tg = new TaxonomicGroup
				{
					taxonomicGroupUuid = IntUuIdConverter.ToUuId(t.GroupID),
					parentTaxonomicGroupUuid = IntUuIdConverter.ToUuId(t.GroupIDParent),
					name = t.GroupName,
					nameSortable = t.SortName,
					taxonomicRankCode = ConvertRankId(t.RankID),
				};
				_db.Insert(tg);
			}
		}

		/// <summary>
		/// Staff teams come from the AccessionType code list, and accessions link to them through
		/// ToUuId(AccTypeID).
		/// </summary>
		private void CreateStaffTeams()
		{
			foreach (var list in _serverData.CoreData.CodeTablesData.CodeLists
				.Where(v => v.CodeListTypeID == (int) CodeListType.AccessionType))
			{
				var t = new StaffTeam
				{
					staffTeamUuid = IntUuIdConverter.ToUuId(list.CodeID),
					shortCode = list.Codevalue,
					name = list.CodeName,
				};
				_db.Insert(t);
			}
		}

		/// <summary>
		/// Accessions link here through ToUuId(RestrictID) as significanceRankUuid.
		/// </summary>
		private void CreateSignificanceRanks()
		{
			foreach (var list in _serverData.CoreData.CodeTablesData.Restrictions)
			{
				var t = new SignificanceRank
				{
					significanceRankUuid = IntUuIdConverter.ToUuId(list.RestrictID),
					shortCode = list.RestrictCode,
					name = list.RestrictName,
				};
				_db.Insert(t);
			}
		}

		/// <summary>
		/// materialGroupUuid uses the same ItemTypeID conversion as CreateMaterialGroups, so each
		/// label type points at its material group row; LabelUsage is stored as its text form, or
		/// null when absent.
		/// </summary>
		private void CreateMaterialLabelTypes()
		{
			foreach (var list in _serverData.CoreData.CodeTablesData.LabelTypes)
			{
				var lt = new MaterialLabelType
				{
					materialLabelTypeUuid = IntUuIdConverter.ToUuId(list.LabelTypeID),
					shortCode = list.LabelCode,
					name = list.LabelName,
					description = list.LabelDescr,
					materialGroupUuid = IntUuIdConverter.ToUuId(list.ItemTypeID),
					dataEntrySettings = list.LabelUsage?.ToString()
				};
				_db.Insert(lt);
			}
		}

		private void CreateMaterialLabelStatus()
		{
			// Selects code-list entries with type id 35; material labelStatusUuid fields refer to
			// these rows through ToUuId of their ids.
			foreach (var list in _serverData.CoreData.CodeTablesData.CodeLists
				.Where(v => v.CodeListTypeID == 35))
			{
				var s = new MaterialLabelStatus
				{
					labelStatusUuid = IntUuIdConverter.ToUuId(list.CodeID),
					title = list.CodeName,
					value = list.Codevalue
				};
				_db.Insert(s);
			}
		}

		/// <summary>
		/// Material groups are keyed by ToUuId(ItemTypeID), the key that label types, status types,
		/// locations and materials refer to.
		/// </summary>
		private void CreateMaterialGroups()
		{
			foreach (var g in _serverData.CoreData.CodeTablesData.ItemTypes)
			{
				var mg = new MaterialGroup
				{
					materialGroupUuid = IntUuIdConverter.ToUuId(g.ItemTypeID),
					shortCode = g.ItemTypeCode,
					name = g.ItemTypeName,
					materialCategory = (int)g.ItemKindType
				};
				_db.Insert(mg);
			}
		}

		private void CreateMaterialStatusTypes()
		{
			foreach (var status in _serverData.CoreData.CodeTablesData.ItemStatuses)
			{
				var ms = new MaterialStatusType
				{
					statusTypeUuid = IntUuIdConverter.ToUuId(status.StatusID),
					materialGroupUuid = IntUuIdConverter.ToUuId(status.ItemTypeID),
					shortCode = status.StatusCode,
					name = status.StatusText,
					dataEntrySettings = ConvertStatusContext(status.StatusContext),
					collectionStatus = ConvertToCollectionStatus(status.StatusType)
				};

				// The initializer's ConvertStatusContext call still runs, so an unknown context
				// throws and aborts the build. The stored value is then set here: Treatment gives
				// a text holding the Treatment enum's number, and anything else, null included,
				// gives 0.
				ms.dataEntrySettings = status.StatusContext == ItemStatusContext.Treatment
					? $"{{ 'statusContext' : {(int)ItemStatusContext.Treatment}}}"
					: "{ 'statusContext' : 0}";

				_db.Insert(ms);
			}
		}

		/// <summary>
		/// Maps the four known status types to single letters; any other value throws, which rolls
		/// back the whole build.
		/// </summary>
		private string ConvertToCollectionStatus(ItemStatusType itemStatusType)
		{
			switch (itemStatusType)
			{
				case ItemStatusType.Dispersed:
					return "D";
				case ItemStatusType.Collection:
					return "C";
				case ItemStatusType.OffSite:
					return "O";
				case ItemStatusType.Stored:
					return "S";
				default:
					throw new ArgumentOutOfRangeException(nameof(itemStatusType), itemStatusType, null);
			}
		}

		/// <summary>
		/// Null means no context and gives null; only Treatment and Dormant have names, and any
		/// other value throws.
		/// </summary>
		private string ConvertStatusContext(ItemStatusContext? itemStatusContext)
		{
			if (itemStatusContext != null)
			{
				switch (itemStatusContext)
				{
					case ItemStatusContext.Treatment:
						return "Treatment";
					case ItemStatusContext.Dormant:
						return "Dormant";
				}

				throw new ArgumentOutOfRangeException(nameof(itemStatusContext), itemStatusContext,
					"Failed at ConvertStatusContext");
			}

			return null;
		}

		/// <summary>
		/// Writes through the shared connection, so when called from CreateBriefcaseDatabase it is
		/// part of that transaction. Taxon uuids come from TaxonID, the same number that
		/// accessions, images and ticket entries convert.
		/// </summary>
		public void CreateScientificNameAcceptedApp()
		{
			// We still use TaxonExt here due to having some use of the table in parts of the library in addition to what TaxonLib returns
			foreach (var t in _serverData.CoreData.TaxaEx)
			{
				var tf = new ScientificNameAcceptedApp
				{
					taxonUuid = IntUuIdConverter.ToUuId(t.TaxonID),
					scientificName = t.TaxonName,
					scientificNameShort = t.AbbreviatedName,
					taxonomicGroupUuid = IntUuIdConverter.ToUuId(t.GroupID),
					parentTaxonomicGroupUuid = IntUuIdConverter.ToUuId(t.GroupIDParent),
					scientificNameSortable = t.SortName,
				};
				_db.Insert(tf);
			}
		}

		/// <summary>
		/// Only the first institution is used. First() throws on an empty list and new Guid throws
		/// on a malformed InstUuid, and either failure rolls back the build.
		/// </summary>
		private CollectionOwner CreateCollectionOwner()
		{
			// According to DataLayer model there can be several but we stabilize on the first.
			var owner = _serverData.CoreData.Institutions.First();

			var o = new CollectionOwner
			{
				ownerUuid = IntUuIdConverter.ToUuId(owner.InstID),
				datasetOwnerUuid = new Guid(owner.InstUuid),
				shortCode = owner.InstCode,
				name = owner.Instname,
				addressLine1 = owner.Address,
				city = owner.PostOffice,
				countryCode = owner.CountryCode,
				email = owner.EMail,
				website = owner.WebSiteUrl,
				notes = owner.Comment,
			};
			_db.Insert(o);
			return o;
		}

		/// <summary>
		/// Uses the first collection and its map if one exists; when no map has the collection's
		/// CollMapID, the five map-derived fields stay null. The returned site supplies the uuid
		/// and collectionId used by most later steps.
		/// </summary>
		private CollectionSite CreateCollectionSite(Guid ownerUuid)
		{
			var collection = _serverData.CoreData.Collections.First(); // Only one collection in DataCapture
			var collMap = _serverData.CoreData.CollMaps.FirstOrDefault(m => m.CollMapID == collection.CollMapID);

			var c = new CollectionSite
			{
				collectionSiteUuid = IntUuIdConverter.ToUuId(collection.CollID),
				collectionId = collection.CollID.ToString(),
				ownerUuid = ownerUuid,
				shortCode = collection.CollCode,
				datasetUuid = new Guid(collection.CollUuid),
				name = collection.CollName,
				accessionNumberFormat = collection.AccNoFormat,
				materialGroupNames = collection.ItemTypes,
				DefaultUnitOfMeasurement = MeasureUnitHelper.ConvertToString((int)collection.MeasureUnit),
				// Defaults from map
				decimalLatitude = collMap?.CenterLatDD,
				decimalLongitude = collMap?.CenterLongDD,
				defaultZoomLevel = collMap?.DefaultZoom,
				geodeticDatum = collMap?.GeoDatum.ToString(),
				coordinatesFormat = collMap?.CoordFormat.ToString(),
			};
			_db.Insert(c);
			return c;
		}

		/// <summary>
		/// Only entries with no kind or the location kind become collection locations; photo
		/// locations become features in CreateFeaturesAndFeatureTypes.
		/// </summary>
		private void CreateLocations(Guid collectionSiteUuid)
		{
			foreach (var l in _serverData.CoreData.CodeTablesData.CollLocations.Where(l => l.PlaceKindType == null || l.PlaceKindType == LocationKindType.cTypeLocation))
			{
				var location = new CollectionLocation
				{
					collectionLocationUuid = IntUuIdConverter.ToUuId(l.PlaceID),
					collectionSiteUuid = collectionSiteUuid,
					parentCollectionLocationUuid = IntUuIdConverter.ToUuId(l.PlaceIDParent),
					shortCode = l.PlaceCode,
					shortCodePath = l.PlaceCodeTree?.ReplacePathDivider(),
					name = l.PlaceName,
					decimalLatitude = l.CoordLatDD,
					decimalLongitude = l.CoordLongDD,
					materialGroupUuid = IntUuIdConverter.ToUuId(l.ItemTypeID),
					sinDecimalLatitude = l.SinLat,
					sinDecimalLongitude = l.SinLong,
					cosDecimalLatitude = l.CosLat,
					cosDecimalLongitude = l.CosLong
				};

				// Active locations get a window from MinValue to MaxValue; inactive ones get a
				// window that starts and ends at MinValue, so it never covers any time.
				if(l.Active)
				{
					location.activeFromUTC = DateTime.MinValue;
					location.activeToUTC = DateTime.MaxValue;
				}
				else
				{
					location.activeFromUTC = DateTime.MinValue;
					location.activeToUTC = DateTime.MinValue;
				}

				_db.Insert(location);
			}
		}
		/// <summary>
		/// One fixed feature type with uuid ToUuId(1) is created, and every photo location becomes
		/// a feature of that type.
		/// </summary>
		private void CreateFeaturesAndFeatureTypes(Guid collectionSiteUuid)
		{
			// There is only one Feature Type in DC so we create this fixed object
			var featureType = new FeatureType
			{
				featureTypeUuid = IntUuIdConverter.ToUuId(1),
				name = "SurveyPoint",
				shortCode = "SP"
			};

			_db.Insert(featureType);

			// Insert photo localities as actual Features
			foreach (var l in _serverData.CoreData.CodeTablesData.CollLocations.Where(l => l.PlaceKindType == LocationKindType.cTypePhotoLocation))
			{
				var f = new Feature
				{
					featureUuid = IntUuIdConverter.ToUuId(l.PlaceID),
					collectionSiteUuid = collectionSiteUuid,
					featureTypeUuid = featureType.featureTypeUuid,
					shortCode = l.PlaceCode,
					name = l.PlaceName,
					decimalLatitude = l.CoordLatDD,
					decimalLongitude = l.CoordLongDD,
				};

				// Active features start at the time of the build rather than MinValue; inactive
				// ones get the same empty window as locations.
				if (l.Active)
				{
					f.activeFromUTC = DateTime.Now;
					f.activeToUTC = DateTime.MaxValue;
				}
				else
				{
					f.activeFromUTC = DateTime.MinValue;
					f.activeToUTC = DateTime.MinValue;
				}

				_db.Insert(f);
			}
		}

		// CollObjects
		public void CreateAccessions(Guid collectionSiteUuid, bool createChildren, string dbVersion, Anonymizer anon)
		{
			// Clears any earlier LastException. This method catches nothing, so a failure here
			// reaches the caller; inside CreateBriefcaseDatabase, that is the shared catch and
			// rollback.
			LastException = null;

			foreach (var collObject in _serverData.CollectionData.CollObjects)
			{
				Locality locality = null;

				// A null LocID skips the lookup, and a LocID with no matching locality also leaves
				// locality null, so localityDigest is null when not anonymized.
				if (collObject.LocID != null)
				{
					// Find locality
					locality = _serverData.CollectionData.Localities.FirstOrDefault(l => l.LocID == collObject.LocID);
				}

				// Insert into accession-table
				var accession = new AccessionApp
				{
					accessionUuid = IntUuIdConverter.ToUuId(collObject.ObjectID),
					collectionUuid = collectionSiteUuid,
					collectionSiteUuid = collectionSiteUuid,
					taxonUuid = IntUuIdConverter.ToUuId(collObject.TaxonID),
					identificationQualifierCode = GetCodeSafe(collObject.DetTypeID),
					accessionNumber = collObject.AccNoFull,
					alternativeAccessionNumber = collObject.AccNo,
					geographicLocationUuid = IntUuIdConverter.ToUuId(collObject.LocID),
					collectionHabitat = collObject.Habitat,
					otherCatalogNumbers = collObject.OriginRef,
					// anon handled
					donorDetails = anon == null ? collObject.OriginName : anon.GetFullName(),
					provenanceCategoryCode = GetCodeSafe(collObject.ProvenanceID),
					propagationHistoryUuid = IntUuIdConverter.ToUuId(collObject.PropHistID),
					collectionRecordedBy = collObject.Collector,
					collectionRecordNumber = collObject.CollNo,
					individualCount = collObject.SpecCount,
					accessionMaterialTypeUuid = IntUuIdConverter.ToUuId(collObject.MatTypeID),
					sexCode = GetCodeSafe(collObject.SexTypeID),
					// anon handled
					notes = anon == null ? collObject.Comment : anon.GetComment(),
					staffTeamUuid = IntUuIdConverter.ToUuId(collObject.AccTypeID),
					// anon handled
					localityDigest = anon != null ? anon.GetComment() : locality?.LocalityFull,
					// copied blindly
					insertedBy = collObject.RegInit,
					insertedUTC = collObject.RegDate,
					changedBy = collObject.ModInit,
					changedUTC = collObject.ModDate,
					identifiedBy = anon == null ? collObject.DetPerson : anon.GetInit(),
					identificationRemarks = anon == null ? collObject.DetComment : anon.GetComment(),
					significanceRankUuid = IntUuIdConverter.ToUuId(collObject.RestrictID),
					identificationVerificationStatusCode = GetCodeSafe(collObject.DetLevelID),
					// not available serverside
					updateKind = (int)TellaZo.DataLayer2.Model.CollectionUpdateKind.Create // 0
				};
				// Accession year is parsed on its own, while collection date uses start and end
				// together; each pair of fields stays unset when parsing fails.
				DateRange dr;
				if (DateRange.TryParse(collObject.AccYear, out dr))
				{
					accession.accessionDate = dr.StartDate;
					accession.accessionDateTo = dr.EndDate;
				}

				if (DateRange.TryParse(collObject.CollDate, collObject.CollDateEnd, out dr))
				{
					accession.collectionDate = dr.StartDate;
					accession.collectionDateTo = dr.EndDate;
				}

				// DetDate is an object whose DateString is parsed, so a null DetDate skips this
				// step.
				if (collObject.DetDate != null)
				{
					if (DateRange.TryParse(collObject.DetDate.DateString, out dr))
					{
						accession.identifiedDate = dr.StartDate;
						accession.identifiedDateTo = dr.EndDate;
					}
				}

				// Collection properties are stored as JSON only when at least one of aspect, slope
				// or description is set; otherwise the column stays null.
				if (collObject.Aspect != null ||
				    collObject.Slope != null ||
				    collObject.CollDescr != null)
				{
					accession.collectionProperties = JsonConvert.SerializeObject(new AccessionCollectionProperties
					{
						Aspect = collObject.Aspect,
						Slope = collObject.Slope,
						Description = collObject.CollDescr
					});
				}


				_db.Insert(accession);

				// With createChildren false only accession rows are written;
				// CreateAccessionMaterials(string) can add the materials afterwards.
				if (createChildren)
				{
					CreateAccessionMaterials(collObject.CollItems, dbVersion, anon);
				}
			}
		}

		// CollItems
		private void CreateAccessionMaterials(IEnumerable<CollItem> list, string dbVersion, Anonymizer anon)
		{
			// Materials link to their accession through ToUuId(ObjectID), and to their group,
			// location, status and label rows through the same id conversion used when those rows
			// were written.
			foreach (var item in list)
			{
				// Insert into material-table
				var material = new AccessionMaterialApp
				{
					materialUuid = IntUuIdConverter.ToUuId(item.ItemID),
					accessionUuid = IntUuIdConverter.ToUuId(item.ObjectID),
					materialGroupUuid = IntUuIdConverter.ToUuId(item.ItemTypeID),
					materialQualifier = item.ItemNo.ToString(),
					materialNumber = item.ItemAccNoFull,
					collectionLocationUuid = IntUuIdConverter.ToUuId(item.PlaceID),
					locationReference = item.PlaceRef,
					statusUuid = IntUuIdConverter.ToUuId(item.StatusID),
					// anon handled
					statusRecordedBy = anon != null ? anon.GetInit() : item.StatusPerson,
					permitUuid = IntUuIdConverter.ToUuId(item.RestrictID),
					quantityAvailable = item.SpecimenCount,
					originalCoordX = item.MapCoordX,
					originalCoordY = item.MapCoordY,
					decimalLatitude = item.CoordLatDD,
					decimalLongitude = item.CoordLongDD,
					sinDecimalLatitude = item.SinLat,
					sinDecimalLongitude = item.SinLong,
					cosDecimalLatitude = item.CosLat,
					cosDecimalLongitude = item.CosLong,
					externalReferenceNumber = item.ExternalRef,
					// anon handled
					notes = anon == null ? item.Comment : anon.GetComment(),
					alternativeMaterialNumber = item.ItemConsNo,
					conditionCode = ToItemConditionText((int?)item.Condition, dbVersion),
					// copied blindly
					insertedBy = item.RegInit,
					insertedUTC = item.RegDate,
					changedBy = item.ModInit,
					changedUTC = item.ModDate,
					height = item.Height,
					numberOfTrunks = item.Trunks,
					diameter = item.StemDiam,
					girth = item.StemGirth,
					altitude = item.Altitude,
					crownSizeNorth = item.CrownN,
					crownSizeSouth = item.CrownS,
					crownSizeEast = item.CrownE,
					crownSizeWest = item.CrownW,
					environment = item.PropEnvironment,
					treatment = item.PropTreatment,
					medium = item.PropMedium,
					containerType = item.PropContainer,
					treatmentDuration = item.PropDuration,
					propagule = item.PropMaterial,
					labelTypeUuid = IntUuIdConverter.ToUuId(item.LabelTypeID),
					labelTypeUuid2 = IntUuIdConverter.ToUuId(item.LabelTypeID2),
					labelStatusUuid = IntUuIdConverter.ToUuId(item.LabelStatusID),
					labelStatusUuid2 = IntUuIdConverter.ToUuId(item.LabelStatusID2),
					labelQuantity = (int?)item.LabelCount,
					labelQuantity2 = (int?)item.LabelCount2,
					locationSecondaryReference = item.PlaceSubRef,
					quantityReceived = item.PropQuantity,
					// anon handled
					treatmentNote = anon == null ? item.PropComment : anon.GetComment(),
					// not available serverside
					updateKind = (int)TellaZo.DataLayer2.Model.CollectionUpdateKind.Create // 0
				};

				DateRange dr;
				// Status date is parsed only when StatusDate is present; otherwise both fields
				// stay unset.
				if (item.StatusDate != null && DateRange.TryParse(item.StatusDate.DateString, out dr))
				{
					material.statusDate = dr.StartDate;
					material.statusDateTo = dr.EndDate;
				}

				_db.Insert(material);
			}
		}

		/// <summary>
		/// Null gives null. Otherwise the number is read as a member of the old or new condition
		/// enum, chosen by dbVersion, and stored as that member's name; a number with no named
		/// member comes out as its digits, as Enum.ToString does.
		/// </summary>
		private string ToItemConditionText(int? itemCondition, string dbVersion)
		{
			if (itemCondition == null)
			{
				return null;
			}

			if (IrisDatabaseVersions.UseOldItemCondition(dbVersion))
			{
				return ((ItemConditionTypeOld?)itemCondition).ToString();
			}

			return ((ItemConditionTypeNew?)itemCondition).ToString();
		}

		// CollImages
		private void CreateMultimedia(Anonymizer anon)
		{
			// Image and thumbnail bytes are copied into arrays; a missing image leaves the field
			// null.
			foreach (var image in _serverData.CollectionData.CollImages)
			{
				// We dont use image.OriginRef = file name to save storage space and duplicates.
				var multimedia = new Multimedia()
				{
					multimediaUuid = IntUuIdConverter.ToUuId(image.ImageID),
					taxonUuid = IntUuIdConverter.ToUuId(image.TaxonID),
					accessionUuid = IntUuIdConverter.ToUuId(image.ObjectID),
					materialUuid = IntUuIdConverter.ToUuId(image.ItemID),
					dataSourcePrimaryKey = image.ImageID.ToString(),
					type = image.ImageType,
					ranking = image.StatusType,
					content = image.ImageFull?.ToArray(),
					thumbnail = image.ImageThumb?.ToArray(),
					description = image.Origin,
					// anon handled
					creator = anon == null ? image.Provider : anon.GetFullName(),
					numberOfPixels = image.ImageSizePix,
					numberOfBytes = image.ImageSizeByte,
					// anon handled
					notes = anon == null ? image.Comment : anon.GetComment(),
					// copied blindly
					insertedBy = image.RegInit,
					insertedUTC = image.RegDate,
					changedBy = image.ModInit,
					changedUTC = image.ModDate,
					// not available serverside
					updateKind = (int)TellaZo.DataLayer2.Model.CollectionUpdateKind.Create, // 0
				};

				DateRange dr;
				// Creation dates are set only when ImageDate is present and its text parses.
				if (image.ImageDate != null && DateRange.TryParse(image.ImageDate.DateString, out dr))
				{
					multimedia.created = dr.StartDate;
					multimedia.createdTo = dr.EndDate;
				}

				_db.Insert(multimedia);
			}
		}

		/// <summary>
		/// Looks up a code by CodeID across all code lists, whatever their type, and returns its
		/// value. A null id or an id with no entry gives null, and the first match wins if ids
		/// repeat.
		/// </summary>
		private string GetCodeSafe(int? codeId)
		{
			// Either we cannot find the codelist or the codeId is null

			return _serverData.CoreData.CodeTablesData.CodeLists.FirstOrDefault(c => c.CodeID == codeId)?.Codevalue;
		}

		/// <summary>
		/// Writes materials for every accession with no anonymization and without opening a
		/// transaction of its own.
		/// </summary>
		public void CreateAccessionMaterials(string dbVersion)
		{
			foreach (var collObject in _serverData.CollectionData.CollObjects)
			{
				CreateAccessionMaterials(collObject.CollItems, dbVersion, null);
			}
		}

		/// <summary>
		/// Each construction appends six more entries, so building two repositories on the same
		/// snapshot adds the set twice.
		/// </summary>
		private void AddConditionCodesToCodeList()
		{
			// Add conditioncodes to codelist so they can be anonymized and inserted in their own table.
			
			var list = _serverData.CoreData.CodeTablesData.CodeLists;

			// New ids start just past the highest existing CodeID, so they never clash with
			// existing ones: with a highest id of 120 the six entries get 121 to 126. Max throws
			// on an empty list.
			int index = list.Max(x => x.CodeID) + 1;

			// Codevalue holds the condition enum member's number as text, and SortSeq runs from 1
			// to 6 in order from Critical to Excellent.
			list.Add(new Codelist
			{
				CodeID = index++,
				CodeListTypeID =  ConditionCodeListType,
				CodeName = "Critical",
				Codevalue = Convert.ToInt32(ItemConditionType.Critical).ToString(),
				SortSeq = 1,
			});
			list.Add(new Codelist
			{
				CodeID = index++,
				CodeListTypeID =  ConditionCodeListType,
				CodeName = "Poor",
				Codevalue = Convert.ToInt32(ItemConditionType.Poor).ToString(),
				SortSeq = 2,
			});
			list.Add(new Codelist
			{
				CodeID = index++,
				CodeListTypeID =  ConditionCodeListType,
				CodeName = "Fair",
				Codevalue = Convert.ToInt32(ItemConditionType.Fair).ToString(),
				SortSeq = 3,
			});
			list.Add(new Codelist
			{
				CodeID = index++,
				CodeListTypeID =  ConditionCodeListType,
				CodeName = "Normal",
				Codevalue = Convert.ToInt32(ItemConditionType.Normal).ToString(),
				SortSeq = 4,
			});
			list.Add(new Codelist
			{
				CodeID = index++,
				CodeListTypeID =  ConditionCodeListType,
				CodeName = "Good",
				Codevalue = Convert.ToInt32(ItemConditionType.Good).ToString(),
				SortSeq = 5,
			});
			list.Add(new Codelist
			{
				CodeID = index,
				CodeListTypeID =  ConditionCodeListType,
				CodeName = "Excellent",
				Codevalue = Convert.ToInt32(ItemConditionType.Excellent).ToString(),
				SortSeq = 6,
			});
		}
	}
}
