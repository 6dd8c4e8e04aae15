/*
 * Entity Framework context that exposes only the Restriction set and is configured wholly by the
 * options passed in.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer.Context
{
    public class RestrictionContext : DbContext
    {
        public RestrictionContext(DbContextOptions<RestrictionContext> options)
            :base(options) { }

        public DbSet<Restriction> Restriction { get; set; }
    }
}
