/*
 * Reads and writes Image rows, and reads the large ImageFull column only when a caller asks for
 * it. The constructor lists the image table and then the collection-object table. In the select
 * formats, {0} stands for the image table and {1} in the join for the object table;
 * FormatWithTableNames fills them before each query. SearchFor, GetByID and FetchForBreifcase
 * build a WHERE clause with Dapper parameters and return buffered lists or a single row.
 * SQLStatement supplies this class's own insert, update and delete statements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dapper;

using TellaZo.DataLayer;
using TellaZo.DataLayer.Model;

namespace LorreLio.Repositories
{
    public class ImageRepo : RepositoryBase
    {
        /// <summary>
        /// Has the same columns as sqlSelectFmt except ImageFull, so images read through it leave
        /// the full image at its default.
        /// </summary>
        private const string sqlSelectNoImageFmt = "SELECT i.ImageID, i.ObjectID, i.ItemID, i.TaxonID, i.ImageType, i.StatusType ,i.ImageThumb,i.Origin,i.Provider,i.ImageSizePix,i.ImageSizeByte,i.ImageDate,i.Comment,i.RegInit,i.RegDate,i.ModInit,i.ModDate FROM {0} i";
        private const string sqlSelectFmt = "SELECT i.ImageID, i.ObjectID, i.ItemID, i.TaxonID, i.ImageType, i.StatusType ,i.ImageFull, i.ImageThumb,i.Origin,i.Provider,i.ImageSizePix,i.ImageSizeByte,i.ImageDate,i.Comment,i.RegInit,i.RegDate,i.ModInit,i.ModDate FROM {0} i";
        private const string whereExpr = " WHERE i.ImageID = @ImageID ";
        /// <summary>
        /// Appended to a select format before formatting, so FetchForBreifcase can filter images by
        /// the CollID of the object that owns them.
        /// </summary>
        private const string joinObjectsFmt = " JOIN {1} o ON i.ObjectID = o.ObjectID ";

        private const string sqlUpdate = "UPDATE Image SET ObjectID = @ObjectID, ItemID = @ItemID, TaxonID = @TaxonID, ImageType = @ImageType, StatusType = @StatusType, ImageFull = @ImageFull, ImageThumb = @ImageThumb, Origin = @Origin, Provider = @Provider, ImageSizePix = @ImageSizePix, ImageSizeByte = @ImageSizeByte, ImageDate = @ImageDate, Comment = @Comment, RegInit = @RegInit, RegDate = @RegDate, ModInit = @ModInit, ModDate = @ModDate WHERE ImageID = @ImageID";

        private const string sqlInsert = @"INSERT INTO Image(ImageID,ObjectID,ItemID,TaxonID,ImageType,StatusType,ImageFull,ImageThumb,Origin,Provider,ImageSizePix,ImageSizeByte,ImageDate,Comment,RegInit,RegDate,ModInit,ModDate) VALUES(@ImageID,@ObjectID,@ItemID,@TaxonID,@ImageType,@StatusType,@ImageFull,@ImageThumb,@Origin,@Provider,@ImageSizePix,@ImageSizeByte,@ImageDate,@Comment,@RegInit,@RegDate,@ModInit,@ModDate)";

        private const string sqlDelete = "DELETE FROM Image WHERE ImageId = @ImageId";

        public override string SQLStatement(SQLUpdateType _updateType)
        {
            switch (_updateType)
            {
                case SQLUpdateType.Insert:
                    return sqlInsert;

                case SQLUpdateType.Update:
                    return sqlUpdate;

                case SQLUpdateType.Delete:
                    return sqlDelete;

                default:
                    return base.SQLStatement(_updateType);
            }
        }

        public ImageRepo(string _domainID) : base(_domainID)
        {
            if (ConnectionType == ConnectionType.STANDARD)
            {
                TableName.Add(nameof(Image));
                TableName.Add("CollObject");
            }
            else
            {
                TableName.Add(nameof(Image));
                TableName.Add("CollObject");
            }
        }

        /// <summary>
        /// Conditions are combined through StringBuilderHelper.AddWhereStmt. When both ObjectID and
        /// ImageID are null, no condition is added and every image row is returned.
        /// </summary>
        public List<Image> SearchFor(ImageParams p)
		{
			using (new SuspendChangeTracking())
			{
				var sqlStmt = new StringBuilder();
				var p_dbparams = new DynamicParameters();
				if (p.ObjectID != null)
				{
					StringBuilderHelper.AddWhereStmt(sqlStmt, "ObjectID = @ObjectID");
					p_dbparams.Add("ObjectID", p.ObjectID);
				}
				if (p.ImageID != null)
				{
					StringBuilderHelper.AddWhereStmt(sqlStmt, "ImageID = @ImageID");
					p_dbparams.Add("ImageID", p.ImageID);
				}
				// IncludeFullImage only chooses which column list is read; the filters are the
				// same in both branches.
				if (p.IncludeFullImage)
				{
					return Db.Query<Image>(FormatWithTableNames(sqlSelectFmt) + sqlStmt.ToString(), p_dbparams, buffered: true).ToList();
				}
				else
				{
					return Db.Query<Image>(FormatWithTableNames(sqlSelectNoImageFmt) + sqlStmt.ToString(), p_dbparams, buffered: true).ToList();
				}
			}
		}

        /// <summary>
        /// Returns null when no row has the given ID. The full image is read only when
        /// includeFullImage is true.
        /// </summary>
        public Image GetByID(int ImageID, bool includeFullImage = false)
        {
            using (new SuspendChangeTracking())
            {
                if (includeFullImage)
                {
                    return Db.Query<Image>(FormatWithTableNames(sqlSelectFmt) + whereExpr, new { ImageID }).FirstOrDefault();
                }
                else
                {
                    return Db.Query<Image>(FormatWithTableNames(sqlSelectNoImageFmt) + whereExpr, new { ImageID }).FirstOrDefault();
                }
            }
        }

        public List<Image> FetchForBreifcase(BriefcaseFilter filter)
        {
            using (new SuspendChangeTracking())
            {
                var sqlStmt = new StringBuilder();
                var p_dbparams = new DynamicParameters();

                // The collection filter is always applied, through the join from each image to its
                // object.
                StringBuilderHelper.AddWhereStmt(sqlStmt, "o.CollID = @CollID");
                p_dbparams.Add("CollID", filter.CollID);

                // A MaxImageRank of zero or below means no status limit. With 2, images with
                // StatusType 1 or 2 pass and StatusType 3 is excluded.
                if (filter.MaxImageRank > 0)
                {
                    StringBuilderHelper.AddWhereStmt(sqlStmt, "i.StatusType <= @StatusType");
                    p_dbparams.Add("StatusType", filter.MaxImageRank);
                }

                return Db.Query<Image>(FormatWithTableNames(sqlSelectNoImageFmt + joinObjectsFmt) + sqlStmt.ToString(), p_dbparams, buffered: true).ToList();
            }
        }
    }
}
