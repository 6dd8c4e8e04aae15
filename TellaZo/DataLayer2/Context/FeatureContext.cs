/*
 * Entity Framework Core context that maps only the Feature table, keyed by featureUuid. GetContext
 * builds it from a path through Options<FeatureContext>.Get, and the caller must dispose the
 * context it returns.
 */
using Microsoft.EntityFrameworkCore;
using TellaZo.DataLayer2.Helpers;
using TellaZo.DataLayer2.Model;

namespace TellaZo.DataLayer2.Context
{
    public class FeatureContext : DbContext
    {
        public FeatureContext(DbContextOptions<FeatureContext> options)
            : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Feature>()
                .HasKey(c => new { c.featureUuid });

            base.OnModelCreating(modelBuilder);
        }

        public static FeatureContext GetContext(string path)
        {
            return new FeatureContext(Options<FeatureContext>.Get(path));
        }

        public DbSet<Feature> Feature { get; set; }
    }
}
