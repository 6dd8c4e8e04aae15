/*
 * Gives Codelist an entity configuration whose Configure adds nothing, so Entity Framework's
 * default mapping stands.
 */
using TellaZo.DataLayer.Model;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TellaZo.DataLayer.Configuration
{
    public class CodelistConfig : IEntityTypeConfiguration<Codelist>
    {
        public void Configure(EntityTypeBuilder<Codelist> builder)
        {

        }
    }
}
