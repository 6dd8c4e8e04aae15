/*
 * Maps ExportImage records to CSV columns for CsvHelper, with Action pinned as the first column
 * and the other properties under fixed header names.
 */
using CsvHelper.Configuration;
using LorreLio.BusinessLayer.Post.Pocos;

namespace SolbeTo.Services.ExportMaps
{
    public class CollImageMap : ClassMap<ExportImage>
    {
        public CollImageMap()
        {
            Map(m => m.Action).Index(0);
        Map(m => m.ImageID).Name("ImageID");
        Map(m => m.ObjectID).Name("ObjectID");
        Map(m => m.ItemNoString).Name("ItemNo");
        Map(m => m.ImageFile).Name("ImageFile");
        Map(m => m.Origin).Name("ImageOrigin");
        Map(m => m.Provider).Name("ImageProvider");
        Map(m => m.ImageDate).Name("ImageDate");
        Map(m => m.Comment).Name("ImageComment");
        Map(m => m.StatusType).Name("ImageRank");
        Map(m => m.ChangeUuId).Name("ChangeUuId");
        // Passing false creates a new member map instead of reusing the ImageID map above, so the
        // same ID is written a second time under the ExImageId header.
        Map(m => m.ImageID, false).Name("ExImageId");
        }
    }
}
