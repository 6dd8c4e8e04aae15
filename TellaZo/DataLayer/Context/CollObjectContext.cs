/*
 * EF Core context over collection objects, items, code lists, images, search results, taxa,
 * groups, locations and events. The class is abstract, and Get picks the concrete subclass from
 * the database version. CollObjectContextV0 ignores ItemConditionText and then calls this
 * OnModelCreating, which applies the three entity configurations. On providers other than SQLite
 * it also drops the UpdateKind, BriefcaseID and Cos/Sin latitude and longitude properties.
 */
using TellaZo.DataLayer2.Model;
using TellaZo.DataLayer.Configuration;
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;

namespace TellaZo.DataLayer.Context
{
  public abstract class CollObjectContext : DbContext
  {
    protected CollObjectContext(DbContextOptions<CollObjectContext> options) : base(options)
    {}

    public DbSet<CollObject> CollObject { get; set; }

    public DbSet<CollItem> CollItem { get; set; }

    public DbSet<Codelist> Codelist { get; set; }

    public DbSet<Image> Image { get; set; }

    public DbSet<CollItemSearch> SearchResult { get; set; }

    public DbSet<Taxon> Taxon { get; set; }

    public DbSet<TaxGroup> TaxGroup { get; set; }
    
    public DbSet<CollLocation> CollLocation { get; set; }
    
    public DbSet<CollEvent> CollEvent { get; set; }
    
    public DbSet<CollEventEntry> CollEventEntry { get; set; }

    /// <summary>
    /// Condition report is new and should not appear in versions below Version_11
    /// </summary>
    public static CollObjectContext Get(DbContextOptions<CollObjectContext> options, DatabaseVersion databaseVersion)
    {
      // Using separate subclass types lets the two versions have different models, because by
      // default EF Core caches one model per context type.
      if (databaseVersion.IsVersion11OrHigher())
        return new CollObjectContextV11(options);

      return new CollObjectContextV0(options);
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
      builder.ApplyConfiguration(new CollObjectConfig());
      builder.ApplyConfiguration(new CollItemConfig());
      builder.ApplyConfiguration(new ImageConfig());

      // Outside SQLite these properties are left out of the model, so EF Core neither reads nor
      // writes columns for them; on SQLite they stay mapped.
      if (Database.IsSqlite() == false)
      {
        builder.Entity<CollObject>().Ignore(b => b.UpdateKind);
        builder.Entity<CollObject>().Ignore(b => b.BriefcaseID);

        builder.Entity<CollItem>().Ignore(b => b.UpdateKind);
        builder.Entity<CollItem>().Ignore(b => b.BriefcaseID);

        builder.Entity<CollItem>().Ignore(b => b.CosLat);
        builder.Entity<CollItem>().Ignore(b => b.SinLat);
        builder.Entity<CollItem>().Ignore(b => b.CosLong);
        builder.Entity<CollItem>().Ignore(b => b.SinLong);

        builder.Entity<Image>().Ignore(b => b.UpdateKind);
        builder.Entity<Image>().Ignore(b => b.BriefcaseID);
      }

      base.OnModelCreating(builder);
    }
  }
}
