/*
 * EF Core context exposing the Collection and CollMap sets, with no model configuration of its
 * own.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer.Context
{
  public class CollectionContext : DbContext
  {
    public CollectionContext(DbContextOptions<CollectionContext> options) : base(options)
    {}

    public DbSet<Collection> Collection { get; set; }

    
    public DbSet<CollMap> CollMap { get; set; }
  }
}
