/*
 * Entity Framework context that exposes only the SelfPopList set and is configured wholly by the
 * options passed in.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer.Context
{
    public class SelfPopListContext : DbContext
    {
        public SelfPopListContext(DbContextOptions<SelfPopListContext> options)
            :base(options) { }

        public DbSet<SelfPopList> SelfPopList { get; set; }
    }
}
