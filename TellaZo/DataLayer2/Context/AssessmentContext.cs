/*
 * Reads assessments, their entries and the lookup lists used to grade them from a SQLite file
 * through EF Core. Each static helper takes the database path, opens its own context through
 * GetContext, runs its queries and disposes the context before returning, so no context outlives a
 * call. An assessment can be found by a display label built from its number, title and assignee.
 * The updateKind column decides which rows count as locked or as changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;

using TellaZo.DataLayer2.Helpers;
using TellaZo.DataLayer2.Model;

namespace TellaZo.DataLayer2.Context
{
    public class AssessmentContext : DbContext
    {        
        public AssessmentContext(DbContextOptions<AssessmentContext> options)
            : base(options)
        { }        

        /// <summary>
        /// All eleven entities are keyed on their own Uuid property, since none of them follows EF
        /// Core's Id naming convention.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Assessment>().HasKey(c => c.assessmentUuid);
            modelBuilder.Entity<AssessmentEntry>().HasKey(c => c.assessmentEntryUuid);

            modelBuilder.Entity<RetentionCategory>().HasKey(c => c.retentionCategoryUuid);
            modelBuilder.Entity<AmenityClass>().HasKey(c => c.amenityClassUuid);
            modelBuilder.Entity<AgeClass>().HasKey(c => c.ageClassUuid);
            modelBuilder.Entity<UsefulLifeExpectancy>().HasKey(c => c.usefulLifeExpectancyUuid);
            modelBuilder.Entity<AssessmentCondition>().HasKey(c => c.assessmentConditionUuid);
            modelBuilder.Entity<RiskPotential>().HasKey(c => c.riskPotentialUuid);
            modelBuilder.Entity<DamageExtent>().HasKey(c => c.damageExtentUuid);
            modelBuilder.Entity<OccupancyFrequency>().HasKey(c => c.occupancyFrequencyUuid);
            modelBuilder.Entity<AssessmentWorkType>().HasKey(c => c.workTypeUuid);

            base.OnModelCreating(modelBuilder);
        }

        public static AssessmentContext GetContext(string path) => new AssessmentContext(Options<AssessmentContext>.Get(path));
        public DbSet<Assessment> Assessment { get; set; }

        public static async Task<List<Assessment>> GetAllAssessmentsAsync(string path)
        {
            using (var ct = GetContext(path))
            {
                return await ct.Assessment.ToListAsync();
            }
        }        

        public static async Task<Assessment> GetAssessment(string path, Guid assessmentUuid)
        {
            using (var ct = GetContext(path))
            {
                // Returns null when no assessment has that Uuid.
                return await ct.Assessment.Where(e => e.assessmentUuid == assessmentUuid).FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Rebuilds the label "number - title (assignedTo)" for each row and compares it with the
        /// argument, so a string taken from GetUnlockedAssessmentsNameFullWithOwnerAndNumber finds
        /// its row. For example, number 12, title Oaks and assignee team1 give "12 - Oaks (team1)".
        /// Returns null when nothing matches, and the first match when labels repeat; locked rows
        /// can match too.
        /// </summary>
        public static async Task<Assessment> GetAssessmentByNameFullWithOwnerAndNumberAsync(string nameFullWithOwnerAndNumber, string path)
        {
            using (var ct = GetContext(path))
            {
                return await ct.Assessment.Where(t => t.number + " - " + t.title + " (" + t.assignedTo + ")" == nameFullWithOwnerAndNumber).FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Synchronous, unlike its async neighbours; returns each assessment whose updateKind
        /// differs from Locked.
        /// </summary>
        public static List<Assessment> GetUnlockedAssessments(string path)
        {
            using (var c = GetContext(path))
            {
                return c.Assessment.Where(e => e.updateKind != (int) UpdateKind.Locked).ToList();
            }
        }

        public static List<string> GetUnlockedAssessmentsNameFullWithOwnerAndNumber(string path)
        {
            using (var c = GetContext(path))
            {
                // Projects, inside the query, the same label format that
                // GetAssessmentByNameFullWithOwnerAndNumberAsync compares against.
                return c.Assessment.Where(e => e.updateKind != (int) UpdateKind.Locked).Select(e => $"{e.number} - {e.title} ({e.assignedTo})").ToList();
            }
        }

        public DbSet<AssessmentEntry> AssessmentEntry { get; set; }

        public static async Task<List<AssessmentEntry>> GetAssessmentEntries(string path, Guid assessmentUuid) {
            using (var ct = GetContext(path))
            {
                // Returns an empty list, not null, when the assessment has no entries or does not
                // exist.
                return await ct.AssessmentEntry.Where(e => e.assessmentUuid == assessmentUuid).ToListAsync();
            }
        }

        public DbSet<RetentionCategory> RetentionCategory { get; set; }
        public DbSet<AmenityClass> AmenityClass { get; set; }
        public DbSet<AgeClass> AgeClass { get; set; }
        public DbSet<UsefulLifeExpectancy> UsefulLifeExpectancy { get; set; }
        public DbSet<AssessmentCondition> AssessmentCondition { get; set; }
        public DbSet<RiskPotential> RiskPotential { get; set; }
        public DbSet<DamageExtent> DamageExtent { get; set; }
        public DbSet<OccupancyFrequency> OccupancyFrequency { get; set; }
        public DbSet<AssessmentWorkType> AssessmentWorkType { get; set; }

        /// <summary>
        /// Fills all nine lookup lists from one context. The awaits in the initializer run one
        /// after another, which matters because an EF Core context cannot run two queries at once.
        /// </summary>
        public static async Task<AssessmentLists> LoadLists(string path)
        {
            using (var ct = GetContext(path))
            {
                return new AssessmentLists {
                    RetentionCategories = await ct.RetentionCategory.ToListAsync(),
                    AmenityClasses = await ct.AmenityClass.ToListAsync(),
                    AgeClasses = await ct.AgeClass.ToListAsync(),
                    UsefulLifeExpectancies = await ct.UsefulLifeExpectancy.ToListAsync(),
                    AssessmentConditions = await ct.AssessmentCondition.ToListAsync(),
                    RiskPotentials = await ct.RiskPotential.ToListAsync(),
                    DamageExtents = await ct.DamageExtent.ToListAsync(),
                    OccupancyFrequencies = await ct.OccupancyFrequency.ToListAsync(),
                    AssessmentWorkTypes = await ct.AssessmentWorkType.ToListAsync()
                };
            }
        }

        public static async Task<Int32> GetChangedCount(string path)
        {
            using (var ct = GetContext(path))
            {
                // Counts rows in the Insert, Update or InsertSaved state in both tables and adds
                // the two counts; Locked and every other state are left out. For example, 2
                // changed assessments and 3 changed entries return 5.
                var assessmentChanges = await ct.Assessment.CountAsync(a => a.updateKind == (int) UpdateKind.Insert || a.updateKind == (int) UpdateKind.Update || a.updateKind == (int) UpdateKind.InsertSaved);
                var entryChanges = await ct.AssessmentEntry.CountAsync(a => a.updateKind == (int) UpdateKind.Insert || a.updateKind == (int) UpdateKind.Update || a.updateKind == (int) UpdateKind.InsertSaved);
                return assessmentChanges + entryChanges;
            }
        }

        public static async Task<Int32> GetLastNumberForNewAssessments(string path)
        {
            using (var ct = GetContext(path))
            {
                // MinAsync over the nullable number yields null for an empty table.
                var result = await ct.Assessment.MinAsync(c => c.number);
                // The lowest number is returned only when it is zero or below; numbers {5, -1, -3}
                // give -3, while numbers {5, 7} or an empty table give 0.
                return result == null || result > 0 /* Minimum for new entries is -1 and decreasing */ ? 0 : result.Value;
            }
        }
    }
}
