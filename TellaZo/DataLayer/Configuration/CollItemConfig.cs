/*
 * Maps CollItem's StatusDate as an owned type in the item's own table, its DateString stored in a
 * column named just StatusDate.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TellaZo.DataLayer.Configuration
{
    internal class CollItemConfig : IEntityTypeConfiguration<CollItem>
    {
        public void Configure(EntityTypeBuilder<CollItem> entity)
        {
            entity.OwnsOne(i => i.StatusDate).Property(p => p.DateString).HasColumnName("StatusDate");
        }
    }
}
