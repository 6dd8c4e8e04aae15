/*
 * Entity describing one map source, keyed by DbID. It holds a Guid string, an integer type, a
 * name, a service URL, a layer, a zoom, bounds, a tile format and WKT text, plus an optional
 * BaseDbID, an optional sort sequence and an Active flag.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TellaZo.DataLayer.Model
{
  public class MapProvider : EntityBase
  {
    [Key]
    public int DbID { get; set; }

    public string Guid { get; set; }

    public int ProviderType { get; set; }

    public string ProviderName { get; set; }

    public string ServiceUrl { get; set; }

    public string Layer { get; set; }

    public string Zoom { get; set; }

    public string Bounds { get; set; }

    public string TileFormat { get; set; }

    public string Wkt { get; set; }

    public int? BaseDbID { get; set; }

    public short? SortSeq { get; set; }

    public bool Active { get; set; }
  }
}
