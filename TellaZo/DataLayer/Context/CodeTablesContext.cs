/*
 * EF Core context built from typed options; it exposes a CodeTables property and leaves model
 * building entirely to the base DbContext.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer.Context
{
  public class CodeTablesContext : DbContext
  {
    public CodeTablesContext(DbContextOptions<CodeTablesContext> options) : base(options)
    {
    }

    public CodeTables CodeTables { get; set; }

    protected override void OnModelCreating(ModelBuilder builder)
    {
      base.OnModelCreating(builder);
    }
  }
}
