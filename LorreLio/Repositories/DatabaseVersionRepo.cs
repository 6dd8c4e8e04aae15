/*
 * Reads and writes the DatabaseVersion table, which records the versions of the application
 * manager, handheld, schema and database. It also rewrites CollItem condition text to match the
 * version found. Get and GetAsync return the row with the lowest VersionId and fall back to a
 * fixed default when the query throws. SQLStatement supplies the insert, update and delete SQL by
 * SQLUpdateType and defers to the base class for other kinds. Insert runs its own statement, which
 * also writes VersionId.
 */
using TellaZo.DataLayer2.Model;
using ServiceStack.OrmLite;
using Dapper;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace LorreLio.Repositories
{
    public class DatabaseVersionRepo : RepositoryBase
    {
        private const string SelectSql = "SELECT * FROM DatabaseVersion ORDER BY VersionId";
        private const string InsertSql =
            "INSERT INTO DatabaseVersion (AppManagerVersion, HandheldVersion, SchemaVersion, IrisDbVersion) VALUES (@AppManagerVersion, @HandheldVersion, @SchemaVersion, @IrisDbVersion)";
        /// <summary>
        /// Has no WHERE clause, so it sets the four version columns on every row of
        /// DatabaseVersion.
        /// </summary>
        private const string UpdateSql =
            "UPDATE DatabaseVersion SET AppManagerVersion=@AppManagerVersion, HandheldVersion=@HandheldVersion, SchemaVersion=@SchemaVersion, IrisDbVersion=@IrisDbVersion";
        private const string DeleteSql = "DELETE FROM DatabaseVersion WHERE VersionId=@VersionId";

        public DatabaseVersionRepo(string domainId) : base(domainId)
        {            
            if (this.ConnectionType == TellaZo.DataLayer.ConnectionType.Service)
            {
                TableName.Add("ExJob");
            }
            else
            {
                TableName.Add("ExJob");
            }
            
        }

        /// <summary>
        /// Returns the first row ordered by VersionId, or null when the table is empty. Any
        /// exception from the query, whatever its cause, yields a default with VersionId 1 and
        /// AppManagerVersion and SchemaVersion set to "1.0", leaving HandheldVersion and
        /// IrisDbVersion unset.
        /// </summary>
        public DatabaseVersion Get()
        {
            try
            {
                var databaseVersion = Db.Query<DatabaseVersion>(SelectSql).FirstOrDefault();
                return databaseVersion;
            }
            catch
            {
                return new DatabaseVersion { VersionId = 1, AppManagerVersion = "1.0", SchemaVersion = "1.0"};
            }
        }

        /// <summary>
        /// Gives the same result and fallback as Get. The await sits inside try, so an exception
        /// from the asynchronous query is also caught.
        /// </summary>
        public async Task<DatabaseVersion> GetAsync()
        {
            try
            {
                var databaseVersion = await Db.QueryFirstOrDefaultAsync<DatabaseVersion>(SelectSql);
                return databaseVersion;
            }
            catch
            {
                return new DatabaseVersion { VersionId = 1, AppManagerVersion = "1.0", SchemaVersion = "1.0"};
            }
        }

        /// <summary>
        /// Unlike InsertSql, this statement writes VersionId from the argument rather than leaving
        /// it out. It returns true when at least one row was inserted.
        /// </summary>
        public bool Insert(DatabaseVersion version)
        {
            var paramMask = new
            {
                VersionId = version.VersionId,
                AppManagerVersion = version.AppManagerVersion,
                HandheldVersion = version.HandheldVersion,
                SchemaVersion = version.SchemaVersion,
                IrisDbVersion = version.IrisDbVersion
            };

            var affected = Db.Execute("INSERT INTO DatabaseVersion (VersionId, AppManagerVersion, HandheldVersion, SchemaVersion, IrisDbVersion) VALUES (@VersionId, @AppManagerVersion, @HandheldVersion, @SchemaVersion, @IrisDbVersion)", paramMask);

            return affected > 0;
        }

        /// <summary>
        /// Serves both Insert and Update from the constants above, while Delete binds only
        /// VersionId.
        /// </summary>
        public override string SQLStatement(SQLUpdateType updateType)
        {
            switch (updateType)
            {
                case SQLUpdateType.Insert:
                    return InsertSql;
                case SQLUpdateType.Update:
                    return UpdateSql;
                case SQLUpdateType.Delete:
                    return DeleteSql;
                default:
                    return base.SQLStatement(updateType);
            }
        }

        /// <summary>
        /// Runs the static overload against this repository's own connection.
        /// </summary>
        public void FillItemConditionTextAccordingToVersion(DatabaseVersion databaseVersion)
        {
            FillItemConditionTextAccordingToVersion(Db, databaseVersion);
        }

        /// <summary>
        /// Maps the numeric Condition code to text with one UPDATE per code, each run separately
        /// with no transaction opened here. Version 11 or higher uses a six-step scale and older
        /// versions a four-step one, so Condition 3 becomes 'Fair' in the first case and 'Good' in
        /// the second. Rows whose code is outside the chosen scale keep their current text.
        /// </summary>
        public static void FillItemConditionTextAccordingToVersion(IDbConnection db, DatabaseVersion databaseVersion)
        {
            if (databaseVersion.IsVersion11OrHigher())
            {
                db.Execute("UPDATE CollItem SET ItemConditionText = 'Critical' WHERE Condition = 1");
                db.Execute("UPDATE CollItem SET ItemConditionText = 'Poor' WHERE Condition = 2");
                db.Execute("UPDATE CollItem SET ItemConditionText = 'Fair' WHERE Condition = 3");
                db.Execute("UPDATE CollItem SET ItemConditionText = 'Normal' WHERE Condition = 4");
                db.Execute("UPDATE CollItem SET ItemConditionText = 'Good' WHERE Condition = 5");
                db.Execute("UPDATE CollItem SET ItemConditionText = 'Excellent' WHERE Condition = 6");
            }
            else
            {
                db.Execute("UPDATE CollItem SET ItemConditionText = 'Poor' WHERE Condition = 1");
                db.Execute("UPDATE CollItem SET ItemConditionText = 'Fair' WHERE Condition = 2");
                db.Execute("UPDATE CollItem SET ItemConditionText = 'Good' WHERE Condition = 3");
                db.Execute("UPDATE CollItem SET ItemConditionText = 'Excellent' WHERE Condition = 4");
            }
        }
    }
}
