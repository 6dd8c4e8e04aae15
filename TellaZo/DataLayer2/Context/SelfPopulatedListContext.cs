/*
 * EF Core context exposing one table of self-populated list rows, keyed by the selfPopId column.
 */
using TellaZo.DataLayer2.Helpers;
using TellaZo.DataLayer2.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer2.Context {
	public class SelfPopulatedListContext : DbContext {
		public SelfPopulatedListContext(DbContextOptions<SelfPopulatedListContext> options) : base(options) { }
		protected override void OnModelCreating(ModelBuilder modelBuilder) {
			modelBuilder.Entity<SelfPopListV2>().HasKey(new string[] { "selfPopId" });
			base.OnModelCreating(modelBuilder);
		}

		/// <summary>
		/// Builds a fresh context from options obtained for the given path; the caller owns it and
		/// must dispose it.
		/// </summary>
		public static SelfPopulatedListContext GetContext(string path) {
			return new SelfPopulatedListContext(Options<SelfPopulatedListContext>.Get(path));
		}

		public DbSet<SelfPopListV2> SelfPopListV2 { get; set; }
	}
}
