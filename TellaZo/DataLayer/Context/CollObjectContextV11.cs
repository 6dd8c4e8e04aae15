/*
 * Context for version 11 and above; it adds nothing, so ItemConditionText stays mapped.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer.Context
{
  public class CollObjectContextV11 : CollObjectContext
  {
    public CollObjectContextV11(DbContextOptions<CollObjectContext> options) : base(options)
    {}
  }
}
