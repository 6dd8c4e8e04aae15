/*
 * Entity Framework context for user tokens and role authorisations, in which UserRoleAuth is keyed
 * by a composite key.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer.Context
{
    public class UserTokenContext : DbContext
    {
        public UserTokenContext(DbContextOptions<UserTokenContext> options)
            : base(options) { }

        public DbSet<UserToken> UserToken { get; set; }
        public DbSet<UserRoleAuth> UserRoleAuth { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Rows are unique only on all four columns together, so one person can hold several
            // rows that differ by collection, module or level.
            modelBuilder.Entity<UserRoleAuth>()
                .HasKey(c => new { c.PersInit, c.CollID, c.Module, c.AccLevel });

            base.OnModelCreating(modelBuilder);
        }

    }
}
