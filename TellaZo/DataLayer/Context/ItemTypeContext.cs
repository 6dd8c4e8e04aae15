/*
 * Entity Framework context that exposes only the ItemType set and is configured wholly by the
 * options passed in.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer.Context
{
    public class ItemTypeContext : DbContext
    {
        public ItemTypeContext(DbContextOptions<ItemTypeContext> options)
            :base(options) { }

        public DbSet<ItemType> ItemType { get; set; }
    }
}
