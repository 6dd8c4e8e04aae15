// Stand-in for the Iris desktop program's assembly Corema.Data.Rules: its settings, sign-on and the
// inbox rules, keeping the inbox in a local folder instead of the Iris database.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using Corema.Data.Common;

namespace Corema.Data.Rules
{
    /// <summary>
    /// The stand-in's settings, from the appSettings of the running program: IrisHost.Folder (the
    /// stand-in's folder; the environment variable IRISHOST_FOLDER overrides it), IrisHost.Users
    /// ("user=password" pairs separated by ';') and IrisHost.ConnString.
    /// </summary>
    internal static class HostSettings
    {
        public static string Folder =>
            Environment.GetEnvironmentVariable("IRISHOST_FOLDER") is string folder && folder.Length > 0
                ? folder
                : ConfigurationManager.AppSettings["IrisHost.Folder"] ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IrisHost");

        public static Dictionary<string, string> Users
        {
            get
            {
                var users = new Dictionary<string, string>();
                foreach (var pair in (ConfigurationManager.AppSettings["IrisHost.Users"] ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var i = pair.IndexOf('=');
                    if (i > 0)
                    {
                        users[pair.Substring(0, i).Trim()] = pair.Substring(i + 1);
                    }
                }
                return users;
            }
        }

        public static string ConnString => ConfigurationManager.AppSettings["IrisHost.ConnString"] ?? string.Empty;
    }

    /// <summary>Where the desktop program keeps its data: the stand-in's folder.</summary>
    public class DbSettings
    {
        public DbSettings(string folder, string connString)
        {
            Folder = folder;
            ConnString = connString;
        }

        public string Folder { get; }
        public string ConnString { get; }
        public string InboxFolder => Path.Combine(Folder, "inbox");
    }

    public static class DbConfig
    {
        public static DbSettings DbSettings { get; private set; }

        public static void InitDbConn()
        {
            DbSettings = new DbSettings(HostSettings.Folder, HostSettings.ConnString);
            Directory.CreateDirectory(DbSettings.InboxFolder);
        }
    }

    /// <summary>Sign-on of the desktop program's users: only the users of the settings pass.</summary>
    public class UserCredDataSetRules
    {
        public UserCredDataSetRules()
        {
        }

        public UserCredDataSetRules(DbSettings dbSettings, LookupDataSet lookupData)
        {
        }

        /// <summary>The initials of the signed-on user.</summary>
        public static string UserInit { get; private set; }

        public bool Logon(string user, string pwd)
        {
            if (user == null || !HostSettings.Users.TryGetValue(user, out var password) || password != pwd)
            {
                return false;
            }
            UserInit = user;
            return true;
        }

        /// <summary>With single sign-on the user's name alone signs on; without it this refuses.</summary>
        public bool Logon(string user, string pwd, bool singleSignOn)
        {
            if (!singleSignOn || user == null || !HostSettings.Users.ContainsKey(user))
            {
                return false;
            }
            UserInit = user;
            return true;
        }

        /// <summary>Records the sign-on in logon.log in the stand-in's folder.</summary>
        public void LogonOk(string userInit)
        {
            Directory.CreateDirectory(HostSettings.Folder);
            File.AppendAllText(Path.Combine(HostSettings.Folder, "logon.log"), $"{DateTime.Now:s} {userInit}{Environment.NewLine}");
        }

        public void SetCollID(UserCredDataSet userCred, int collId)
        {
            userCred.CollID = collId;
        }
    }

    public class CodeDataSetRules
    {
        public CodeDataSetRules(DbSettings dbSettings, LookupDataSet lookupData)
        {
        }

        /// <summary>Reloads the code tables; the stand-in's folder holds none, so the set ends empty.</summary>
        public void FillData(CodeDataSet code)
        {
            code.Clear();
        }
    }

    public static class ExImageTableRules
    {
        /// <summary>Puts the image read from the stream into the row; the callers pass option 0.</summary>
        public static void OpenAndPrepImageData(ExImageTableRow row, Stream stream, int option, string imageDate)
        {
            using (var image = new MemoryStream())
            {
                stream.CopyTo(image);
                row["ImageFull"] = image.ToArray();
                row["ImageSizeByte"] = (int)image.Length;
            }
            row["ImageDate"] = imageDate;
        }
    }

    /// <summary>
    /// The inbox rules of handheld uploads: rows are staged in an ExJobDataSet, and StoreData
    /// stores the job as one file per job in the inbox folder of the stand-in's folder.
    /// </summary>
    public class PdaInDataSetRules
    {
        private readonly DbSettings _dbSettings;

        public PdaInDataSetRules(DbSettings dbSettings, LookupDataSet lookupData)
        {
            _dbSettings = dbSettings;
        }

        public ExJobTableRow GetExJobData(ExJobDataSet data)
        {
            var row = (ExJobTableRow)data.ExJobTable.NewRow();
            row["ExJobStatus"] = 0;
            row["RegInit"] = row["ModInit"] = UserCredDataSetRules.UserInit;
            row["RegDate"] = row["ModDate"] = DateTime.Now;
            data.ExJobTable.Rows.Add(row);
            return row;
        }

        public void SetExJobData(ExJobTableRow row)
        {
            row.EndEdit();
        }

        public ExCollObjectTableRow GetExItemData(ExCollObjectTable table, int objectId) => (ExCollObjectTableRow)NewItem(table, "ObjectID", objectId);

        public ExCollItemTableRow GetExItemData(ExCollItemTable table, int itemId) => (ExCollItemTableRow)NewItem(table, "ItemID", itemId);

        public ExImageTableRow GetExItemData(ExImageTable table, int imageId) => (ExImageTableRow)NewItem(table, "ImageID", imageId);

        public ExCollEventTableRow GetExCollEventData(ExCollEventTable table, int eventId) => (ExCollEventTableRow)NewItem(table, "EventID", eventId);

        public ExCollInspTableRow GetExCollInspData(ExCollInspTable table, int inspId) => (ExCollInspTableRow)NewItem(table, "InspID", inspId);

        public ExCollEventEntryTableRow GetExCollEventEntryData(ExCollEventEntryTable table, int eventEntryId) => (ExCollEventEntryTableRow)NewItem(table, "EventEntryID", eventEntryId);

        public void SetExItemData(DataRow row)
        {
            row.EndEdit();
        }

        /// <summary>
        /// Gives the job the next job id (the last one is kept in jobid.txt in the stand-in's
        /// folder), sets it on every row and writes the job to inbox/job_&lt;id&gt;.xml.
        /// </summary>
        public bool StoreData(ExJobDataSet data)
        {
            var idFile = Path.Combine(_dbSettings.Folder, "jobid.txt");
            var jobId = (File.Exists(idFile) ? int.Parse(File.ReadAllText(idFile).Trim()) : 0) + 1;
            Directory.CreateDirectory(_dbSettings.InboxFolder);
            File.WriteAllText(idFile, jobId.ToString());

            foreach (DataTable table in data.Tables)
            {
                foreach (DataRow row in table.Rows)
                {
                    row["JobID"] = jobId;
                }
            }
            data.WriteXml(Path.Combine(_dbSettings.InboxFolder, $"job_{jobId}.xml"), XmlWriteMode.WriteSchema);
            data.AcceptChanges();
            return true;
        }

        /// <summary>Adds a row staged under the job, with the id of its source row and the next ExItemID.</summary>
        private static DataRow NewItem(ExItemTable table, string idColumn, int id)
        {
            var row = table.NewRow();
            row[idColumn] = id;
            row["ExItemStatus"] = 0;
            row["ExSourceRow"] = table.Rows.Count + 1;
            table.Rows.Add(row);
            return row;
        }
    }
}
