/*
 * Extends the collection item CSV layout with propagation columns. It first registers every column
 * from CollItemMap.BuildMap on this map, then adds the Prop fields, so the static setup of
 * CollItemMap applies here too.
 */
using CsvHelper.Configuration;
using LorreLio.BusinessLayer.Post.Pocos;

namespace SolbeTo.Services.ExportMaps
{
    public class CollPropagationItemMap : ClassMap<ExportCollItem>
    {
        public CollPropagationItemMap()
        {
            CollItemMap.BuildMap(this);
            Map(m => m.PropMaterial).Name("ItemPropagule");
            Map(m => m.PropQuantity).Name("PropQuantity");
            Map(m => m.PropTreatment).Name("PropTreatment");
            Map(m => m.PropEnvironment).Name("PropEnvironment");
            // Map reuses an existing member map by default, so this sets the header of the
            // PropContainer column BuildMap already added instead of adding a second one.
            Map(m => m.PropContainer).Name("PropContainer");
            Map(m => m.PropFailure).Name("PropFailure");
            Map(m => m.PropComment).Name("PropComment");
        }
    }
}
