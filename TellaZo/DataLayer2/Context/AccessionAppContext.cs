/*
 * Entity Framework Core context over a SQLite database file that holds accession records, their
 * materials, multimedia items and accepted scientific names. GetContext builds a new context for a
 * file path through Options<T>.Get, and the caller must dispose it.
 */
using TellaZo.DataLayer2.Helpers;
using TellaZo.DataLayer2.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer2.Context
{
    public class AccessionAppContext : DbContext
    {
        public static AccessionAppContext GetContext(string path) => new AccessionAppContext(Options<AccessionAppContext>.Get(path));        

        public AccessionAppContext(DbContextOptions<AccessionAppContext> options)
            : base(options)
        { }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Each entity is keyed on its own Uuid property, because none of these names fits EF
            // Core's Id key convention.
            modelBuilder.Entity<AccessionApp>().HasKey(c => c.accessionUuid);
            modelBuilder.Entity<AccessionMaterialApp>().HasKey(c => c.materialUuid);
            modelBuilder.Entity<Multimedia>().HasKey(c => c.multimediaUuid);
            modelBuilder.Entity<ScientificNameAcceptedApp>().HasKey(c => c.taxonUuid);

            base.OnModelCreating(modelBuilder);
        }

        public DbSet<AccessionApp> AccessionApp { get; set; }
        public DbSet<AccessionMaterialApp> AccessionMaterialApp { get; set; }
        public DbSet<Multimedia> Multimedia { get; set; }
        public DbSet<ScientificNameAcceptedApp> ScientificNameAcceptedApp { get; set; }
    }
}
