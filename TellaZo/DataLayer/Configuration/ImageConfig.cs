/*
 * Maps Image's ImageDate as an owned type in the image's own table, its DateString stored in a
 * column named just ImageDate.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TellaZo.DataLayer.Configuration
{
    internal class ImageConfig : IEntityTypeConfiguration<Image>
    {
        public void Configure(EntityTypeBuilder<Image> entity)
        {
            entity.OwnsOne(i => i.ImageDate).Property(p => p.DateString).HasColumnName("ImageDate");
        }
    }
}
