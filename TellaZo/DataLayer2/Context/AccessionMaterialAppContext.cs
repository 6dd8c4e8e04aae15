/*
 * EF Core context over a SQLite file with a single AccessionMaterialApp set keyed on materialUuid,
 * the same mapping AccessionAppContext declares. GetContext opens a fresh context on each call,
 * and the caller must dispose it.
 */
using TellaZo.DataLayer2.Helpers;
using TellaZo.DataLayer2.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer2.Context
{
    public class AccessionMaterialAppContext  : DbContext
    {
        public static AccessionMaterialAppContext GetContext(string path) => new AccessionMaterialAppContext(Options<AccessionMaterialAppContext>.Get(path));        

        public AccessionMaterialAppContext (DbContextOptions<AccessionMaterialAppContext> options)
            : base(options)
        { }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<AccessionMaterialApp>().HasKey(c => c.materialUuid);
            base.OnModelCreating(modelBuilder);
        }

        public DbSet<AccessionMaterialApp> AccessionMaterialApp { get; set; }
    }
}
