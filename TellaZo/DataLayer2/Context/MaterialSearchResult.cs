/*
 * Flat data holder for one material search row, with no logic of its own. Fields from the
 * accession, item, taxon, location and status sit side by side, so one object describes a row
 * without further lookups. Nearly every value type is nullable, so a missing related record shows
 * up as null rather than a default.
 */
using System;

namespace TellaZo.DataLayer2.Context
{
    public class MaterialSearchResult
    {
        public Guid AccessionUuid { get; set; }

        public string MaterialQualifier { get; set; }
        
        /// <summary>
        /// AccessionUuid is not nullable but ItemUuid is, so a row always names an accession and
        /// may have no item.
        /// </summary>
        public Guid? ItemUuid { get; set; }

        public string ItemAccNoFull { get; set; }

        public string TaxonName { get; set; }

        public string LocationCode { get; set; }
        public string LocationCodeTree { get; set; }
        public string LocationName { get; set; }

        /// <summary>
        /// CoordLatDD and CoordLongDD belong to the row itself, while LocationCoordLatDD and
        /// LocationCoordLongDD hold the collection location's coordinates; either pair may be null
        /// on its own.
        /// </summary>
        public double? CoordLatDD { get; set; }
        public double? CoordLongDD { get; set; }

        public double? LocationCoordLatDD { get; set; }
        public double? LocationCoordLongDD { get; set; }

        public Guid? MaterialStatusUuid { get; set; }

        public DateTime? ConditionDate { get; set; }

        public string StatusText { get; set; }

        public Guid? CollectionLocationUuid { get; set; }

        public Guid? TaxonUuid { get; set; }

        public Guid? TaxonomicGroupUuid { get; set; }

        public Guid? TaxonomicGroupUuidParent { get; set; }

        public Guid? MaterialGroupUuid { get; set; }

        public string MaterialStatusTypeCollectionStatus { get; set; }

        public Guid? CollectionSiteUuid { get; set; }

        public double? CosLat { get; set; }
        public double? SinLat { get; set; }

        public double? CosLong { get; set; }
        public double? SinLong { get; set; }

        public string LocationReference { get; set; }

        public int? MaterialUpdateKind { get; set; }
        public int? AccessionUpdateKind { get; set; }
    }
}
