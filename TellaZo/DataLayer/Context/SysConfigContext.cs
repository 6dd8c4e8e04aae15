/*
 * Entity Framework context that exposes only the SysConfig set and is configured wholly by the
 * options passed in.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer.Context
{
    public class SysConfigContext : DbContext
    {
        public SysConfigContext(DbContextOptions<SysConfigContext> options)
            :base(options) { }

        public DbSet<SysConfig> SysConfig { get; set; }
    }
}
