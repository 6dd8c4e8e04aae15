/*
 * Reads lookup tables through Entity Framework Core: OnModelCreating sets the primary key of each
 * mapped entity, and each DbSet property exposes one table. The static GetAll helpers share one
 * pattern: open a fresh context from a path with GetContext, run a read-only query, await it and
 * dispose the context. The helpers keep no state between calls, so they need no set-up and no call
 * order. GetPerson is the one helper that filters rather than reading a whole table.
 */
using Microsoft.EntityFrameworkCore;
using TellaZo.DataLayer2.Helpers;
using TellaZo.DataLayer2.Model;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TellaZo.DataLayer2.Context
{
    /// <summary>
    /// Instances are short-lived; the static helpers below create and dispose their own, so callers
    /// only need GetContext when they want to query the sets directly.
    /// </summary>
    public class DataContext : DbContext
    {
        /// <summary>
        /// Takes ready-made options so that GetContext, or a test or host, can choose the provider
        /// and connection.
        /// </summary>
        public DataContext(DbContextOptions<DataContext> options)
            : base(options)
        {
        }

        /// <summary>
        /// Each lookup entity gets an explicit key here, because the key properties do not follow
        /// EF Core's Id or &lt;Type&gt;Id naming convention and the model would otherwise fail to
        /// build for want of a key.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // An anonymous type with a single property makes a one-column key, the same as passing
            // the property alone.
            modelBuilder.Entity<MaterialLabelStatus>()
                .HasKey(c => new { c.labelStatusUuid });
            // Some entities, such as this one, Sex and ProvenanceCategory, are keyed by a code
            // property rather than a uuid.
            modelBuilder.Entity<IdentificationQualifier>()
                .HasKey(c => new { c.identificationQualifierCode });
            modelBuilder.Entity<StaffTeam>()
                .HasKey(c => new { c.staffTeamUuid });
            modelBuilder.Entity<IdentificationVerificationStatus>()
                .HasKey(c => new { c.identificationVerificationStatusCode });
            modelBuilder.Entity<ProvenanceCategory>()
                .HasKey(c => new { c.provenanceCategoryCode });
            modelBuilder.Entity<PropagationHistory>()
                .HasKey(c => new { c.propagationHistoryUuid });
            modelBuilder.Entity<AccessionMaterialType>()
                .HasKey(c => new { c.accessionMaterialTypeUuid });
            modelBuilder.Entity<Sex>()
                .HasKey(c => new { c.sexCode });
            modelBuilder.Entity<SignificanceRank>()
                .HasKey(c => new { c.significanceRankUuid });
            modelBuilder.Entity<Person>()
                .HasKey(c => new { c.personUuid });
            modelBuilder.Entity<MaterialStatusType>()
                .HasKey(c => new { c.statusTypeUuid });
            modelBuilder.Entity<CollectionLocation>()
                .HasKey(c => new { c.collectionLocationUuid });
            modelBuilder.Entity<MaterialGroup>()
                .HasKey(c => new { c.materialGroupUuid });
            modelBuilder.Entity<MaterialLabelType>()
                .HasKey(c => new { c.materialLabelTypeUuid });
            // The entity returned by GetAllTaxa is keyed by taxonUuid.
            modelBuilder.Entity<ScientificNameAcceptedApp>()
                .HasKey(c => new { c.taxonUuid });
            modelBuilder.Entity<TicketType>()
                .HasKey(c => new { c.ticketTypeUuid });

            // The base call comes after the key setup, and the model is built once and then reused
            // for the same context type.
            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// The caller owns the returned context and must dispose it. The path is only handed on to
        /// Options&lt;DataContext&gt;.Get to build the options.
        /// </summary>
        public static DataContext GetContext(string path)
        {
            return new DataContext(Options<DataContext>.Get(path));
        }

        /// <summary>
        /// Without other configuration, EF Core takes the table name from the DbSet property name,
        /// so renaming any of these properties changes which table is queried.
        /// </summary>
        public DbSet<MaterialLabelStatus> MaterialLabelStatus { get; set; }

        /// <summary>
        /// The query is awaited inside the using block. If the task were returned without await,
        /// the context would be disposed before the query ran and the call would fail.
        /// </summary>
        public static async Task<List<MaterialLabelStatus>> GetAllMaterialLabelStatuses(string path)
        {
            using (var ct = GetContext(path))
            {
                // AsNoTracking loads rows without change tracking, so edits to the returned
                // objects are never saved through this context. The "from p ... select p" form is
                // an identity projection, the same as calling ToListAsync on the set directly.
                return await (from p in ct.MaterialLabelStatus.AsNoTracking()
                              select p).ToListAsync();
            }
        }

        public DbSet<IdentificationQualifier> IdentificationQualifier { get; set; }

        public static async Task<List<IdentificationQualifier>> GetAllIdentificationQualifiers(string path)
        {
            using (var ct = GetContext(path))
            {
                return await (from p in ct.IdentificationQualifier.AsNoTracking()
                              select p).ToListAsync();
            }
        }

        public DbSet<StaffTeam> StaffTeam { get; set; }

        public static async Task<List<StaffTeam>> GetAllStaffTeams(string path)
        {
            using (var ct = GetContext(path))
            {
                return await (from p in ct.StaffTeam.AsNoTracking()
                              select p).ToListAsync();
            }
        }

        public DbSet<IdentificationVerificationStatus> IdentificationVerificationStatus { get; set; }

        public static async Task<List<IdentificationVerificationStatus>> GetAllIdentificationVerificationStatuses(string path)
        {
            using (var ct = GetContext(path))
            {
                return await (from p in ct.IdentificationVerificationStatus.AsNoTracking()
                              select p).ToListAsync();
            }
        }

        public DbSet<ProvenanceCategory> ProvenanceCategory { get; set; }

        public static async Task<List<ProvenanceCategory>> GetAllProvenanceCategories(string path)
        {
            using (var ct = GetContext(path))
            {
                return await (from p in ct.ProvenanceCategory.AsNoTracking()
                              select p).ToListAsync();
            }
        }

        public DbSet<PropagationHistory> PropagationHistory { get; set; }

        public static async Task<List<PropagationHistory>> GetAllPropagationHistories(string path)
        {
            using (var ct = GetContext(path))
            {
                return await (from p in ct.PropagationHistory.AsNoTracking()
                              select p).ToListAsync();
            }
        }

        public DbSet<AccessionMaterialType> AccessionMaterialType { get; set; }

        public static async Task<List<AccessionMaterialType>> GetAllAccessionMaterialTypes(string path)
        {
            using (var ct = GetContext(path))
            {
                return await (from p in ct.AccessionMaterialType.AsNoTracking()
                              select p).ToListAsync();
            }
        }

        public DbSet<Sex> Sex { get; set; }

        public static async Task<List<Sex>> GetAllSexes(string path)
        {
            using (var ct = GetContext(path))
            {
                return await (from p in ct.Sex.AsNoTracking()
                              select p).ToListAsync();
            }
        }

        public DbSet<SignificanceRank> SignificanceRank { get; set; }

        public static async Task<List<SignificanceRank>> GetAllSignificanceRanks(string path)
        {
            using (var ct = GetContext(path))
            {
                return await (from p in ct.SignificanceRank.AsNoTracking()
                              select p).ToListAsync();
            }
        }

        public DbSet<Person> Person { get; set; }

        /// <summary>
        /// Returns every Person row and reads the whole table on each call.
        /// </summary>
        public static async Task<List<Person>> GetAllPeople(string path)
        {
            using (var ct = GetContext(path))
            {
                return await (from p in ct.Person.AsNoTracking()
                              select p).ToListAsync();
            }
        }

        /// <summary>
        /// Looks up one person by initials, using its own context like the other helpers.
        /// </summary>
        public static async Task<Person> GetPerson(string initials, string path)
        {
            using (var ct = GetContext(path))
            {
                // FirstOrDefaultAsync yields null when no initials match. With no ordering, if
                // several people share the same initials, which of them comes back is not
                // specified.
                return await (from p in ct.Person.Where(p => p.initials == initials).AsNoTracking()
                              select p).FirstOrDefaultAsync();
            }
        }

        public DbSet<MaterialStatusType> MaterialStatusType { get; set; }

        public static async Task<List<MaterialStatusType>> GetAllMaterialStatusTypes(string path)
        {
            using (var ct = GetContext(path))
            {
                return await (from p in ct.MaterialStatusType.AsNoTracking()
                              select p).ToListAsync();
            }
        }

        public DbSet<CollectionLocation> CollectionLocation { get; set; }

        /// <summary>
        /// Returns CollectionLocation rows; the method name does not follow the entity name.
        /// </summary>
        public static async Task<List<CollectionLocation>> GetAllLocations(string path)
        {
            using (var ct = GetContext(path))
            {
                return await (from p in ct.CollectionLocation.AsNoTracking()
                              select p).ToListAsync();
            }
        }

        public DbSet<MaterialGroup> MaterialGroup { get; set; }

        public static async Task<List<MaterialGroup>> GetAllMaterialGroups(string path)
        {
            using (var ct = GetContext(path))
            {
                return await (from p in ct.MaterialGroup.AsNoTracking()
                              select p).ToListAsync();
            }
        }

        public DbSet<MaterialLabelType> MaterialLabelType { get; set; }

        public static async Task<List<MaterialLabelType>> GetAllMaterialLabelTypes(string path)
        {
            using (var ct = GetContext(path))
            {
                return await (from p in ct.MaterialLabelType.AsNoTracking()
                              select p).ToListAsync();
            }
        }

        public DbSet<ScientificNameAcceptedApp> ScientificNameAcceptedApp { get; set; }

        /// <summary>
        /// Reads the ScientificNameAcceptedApp set; each row is one taxon, keyed by taxonUuid.
        /// </summary>
        public static async Task<List<ScientificNameAcceptedApp>> GetAllTaxa(string path)
        {
            using (var ct = GetContext(path))
            {
                return await (from p in ct.ScientificNameAcceptedApp.AsNoTracking()
                              select p).ToListAsync();
            }
        }

        public DbSet<TicketType> TicketType { get; set; }

        /// <summary>
        /// None of the GetAll helpers has an orderby, so the order of the list is whatever the
        /// database returns.
        /// </summary>
        public static async Task<List<TicketType>> GetAllTicketTypes(string path)
        {
            using (var ct = GetContext(path))
            {
                return await (from p in ct.TicketType.AsNoTracking()
                              select p).ToListAsync();
            }
        }
    }
}
