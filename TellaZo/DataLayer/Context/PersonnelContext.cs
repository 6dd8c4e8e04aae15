/*
 * Entity Framework context that exposes only the Personnel set and is configured wholly by the
 * options passed in.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer.Context
{
    public class PersonnelContext : DbContext
    {
        public PersonnelContext(DbContextOptions<PersonnelContext> options)
            : base(options) { }

        public DbSet<Personnel> Personnel { get; set; }
    }
}
