/*
 * EF Core context over a SQLite file that exposes the single AccessionMaterialAppChecklistView01
 * set, keyed on its Uuid property so EF Core can identify rows. GetContext creates a new context
 * for the given file path, and the caller must dispose it.
 */
using TellaZo.DataLayer2.Helpers;
using TellaZo.DataLayer2.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer2.Context
{
    public class AccessionMaterialAppChecklistView01Context  : DbContext
    {
        public static AccessionMaterialAppChecklistView01Context GetContext(string path) => new AccessionMaterialAppChecklistView01Context(Options<AccessionMaterialAppChecklistView01Context>.Get(path));        

        public AccessionMaterialAppChecklistView01Context (DbContextOptions<AccessionMaterialAppChecklistView01Context> options)
            : base(options)
        { }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<AccessionMaterialAppChecklistView01>().HasKey(c => c.Uuid);
            base.OnModelCreating(modelBuilder);
        }

        public DbSet<AccessionMaterialAppChecklistView01> AccessionMaterialAppChecklistView01 { get; set; }
    }
}
