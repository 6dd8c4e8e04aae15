/*
 * EF Core context over taxonomic groups and accepted scientific names; each static helper opens a
 * short-lived context for a path, runs one ordered read-only query and disposes the context before
 * returning.
 */
using TellaZo.DataLayer2.Helpers;
using TellaZo.DataLayer2.Model;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TellaZo.DataLayer2.Context {
	public class TaxonContext : DbContext {
		public TaxonContext(DbContextOptions<TaxonContext> options) : base(options) { }

		protected override void OnModelCreating(ModelBuilder modelBuilder) {
			// Keys are named by string, so a renamed model property fails only when the model is
			// built, not at compile time.
			modelBuilder.Entity<TaxonomicGroup>().HasKey(new string[] { "taxonomicGroupUuid" });
			modelBuilder.Entity<ScientificNameAcceptedApp>().HasKey(new string[] { "taxonUuid" });
			base.OnModelCreating(modelBuilder);
		}

		public static TaxonContext GetContext(string path) {
			return new TaxonContext(Options<TaxonContext>.Get(path));
		}

		public DbSet<TaxonomicGroup> TaxonomicGroup { get; set; }
		public DbSet<ScientificNameAcceptedApp> ScientificNameAcceptedApp { get; set; }

		public static async Task<List<TaxonomicGroup>> GetAllGeneraAsync(string path) {
			using TaxonContext ct = GetContext(path);
			// Filters on the rank code string "2500", where the families query uses "3500", and
			// returns untracked rows sorted by nameSortable.
			return await ct.TaxonomicGroup
					.Where(f => f.taxonomicRankCode == "2500")
					.OrderBy(f => f.nameSortable).AsNoTracking().ToListAsync();
		}

		public static async Task<List<TaxonomicGroup>> GetAllFamiliesAsync(string path) {
			using TaxonContext ct = GetContext(path);
			return await ct.TaxonomicGroup
					.Where(f => f.taxonomicRankCode == "3500")
					.OrderBy(f => f.nameSortable).AsNoTracking().ToListAsync();
		}
	}
}
