/*
 * Entity Framework context that exposes only the LabelType set and is configured wholly by the
 * options passed in.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer.Context
{
    public class LabelTypeContext : DbContext
    {
        public LabelTypeContext(DbContextOptions<LabelTypeContext> options)
            :base(options) { }

        public DbSet<LabelType> LabelType { get; set; }
    }
}
