/*
 * Maps CollObject's DetDate as an owned type in the object's own table, its DateString stored in a
 * column named just DetDate.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TellaZo.DataLayer.Configuration
{
    internal class CollObjectConfig : IEntityTypeConfiguration<CollObject>
    {
        public void Configure(EntityTypeBuilder<CollObject> entity)
        {
            entity.OwnsOne(c => c.DetDate).Property(p => p.DateString).HasColumnName("DetDate");
        }
    }
}
