/*
 * EF Core context over user role rows keyed by userRoleUuid; unlike the other contexts it has no
 * GetContext helper, so callers must supply the options.
 */
using TellaZo.DataLayer2.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer2.Context {
	public class UserRoleAuthV2Context : DbContext {
		public UserRoleAuthV2Context(DbContextOptions<UserRoleAuthV2Context> options) : base(options) { }
		protected override void OnModelCreating(ModelBuilder modelBuilder) {
			modelBuilder.Entity<UserRoleAuthV2>().HasKey(new string[] { "userRoleUuid" });
			base.OnModelCreating(modelBuilder);
		}

		public DbSet<UserRoleAuthV2> UserRoleAuthV2 { get; set; }
	}
}
