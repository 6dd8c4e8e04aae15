/*
 * Entity Framework context that exposes only the ItemStatus set and is configured wholly by the
 * options passed in.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer.Context
{
    public class ItemStatusContext : DbContext
    {
        public ItemStatusContext(DbContextOptions<ItemStatusContext> options)
            :base(options) { }

        public DbSet<ItemStatus> ItemStatus { get; set; }
    }
}
