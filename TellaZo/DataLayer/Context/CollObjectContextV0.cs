/*
 * Context for databases below version 11: it removes ItemConditionText from the CollItem model and
 * then runs the shared base configuration.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer.Context
{
  public class CollObjectContextV0 : CollObjectContext
  {
    public CollObjectContextV0(DbContextOptions<CollObjectContext> options) : base(options)
    {}

    protected override void OnModelCreating(ModelBuilder builder)
    {
      // for Version_11 only
      builder.Entity<CollItem>().Ignore(i => i.ItemConditionText);
      
      base.OnModelCreating(builder);
    }
  }
}
