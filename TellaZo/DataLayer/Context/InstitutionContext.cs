/*
 * Entity Framework context that exposes only the Institution set and is configured wholly by the
 * options passed in.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer.Context
{
    public class InstitutionContext : DbContext
    {
        public InstitutionContext(DbContextOptions<InstitutionContext> options)
            :base(options) { }

        public DbSet<Institution> Institution { get; set; }
    }
}
