/*
 * Provides the event data context in two shapes chosen by database version. Get returns
 * EventContextV10 when IsVersion1X holds and EventContextV0 otherwise. Both expose the same event,
 * entry and inspection sets, and V0 differs only in leaving four risk properties of CollInsp out
 * of its model.
 */
using TellaZo.DataLayer2.Model;
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer.Context
{
    public abstract class EventContext : DbContext
    {
        protected EventContext(DbContextOptions<EventContext> options)
            : base(options) { }

        public DbSet<CollEvent> CollEvent { get; set; }
        public DbSet<CollEventEntry> CollEventEntry { get; set; }
        public DbSet<CollInsp> CollInsp { get; set; }

        /// <summary>
        /// databaseVersion is dereferenced at once, so it must not be null.
        /// </summary>
        public static EventContext Get(DbContextOptions<EventContext> options, DatabaseVersion databaseVersion)
        {
            if (databaseVersion.IsVersion1X())
                return new EventContextV10(options);

            return new EventContextV0(options);
        }
    }

    public class EventContextV0 : EventContext
    {
        public EventContextV0(DbContextOptions<EventContext> options)
            : base(options) { }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Ignored properties are left out of generated SQL, so a V0 context never reads or
            // writes RiskOfDamage, RiskTargetOccupancy, RiskComment or RiskScore.
            modelBuilder.Entity<CollInsp>().Ignore(rd => rd.RiskOfDamage)
                                           .Ignore(rd => rd.RiskTargetOccupancy)
                                           .Ignore(rd => rd.RiskComment)
                                           .Ignore(rd => rd.RiskScore);

            base.OnModelCreating(modelBuilder);
        }
    }

    public class EventContextV10 : EventContext
    {
        public EventContextV10(DbContextOptions<EventContext> options)
            : base(options) { }
    }

}
