// Stand-in for the CRM engine's database work of a session: creating and opening a database by its .pad file, its settings, backups and sessions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Act.Framework.Database;
using Newtonsoft.Json;

namespace Act.Framework
{
    public partial class ActFramework
    {
        static readonly List<WeakReference<ActFramework>> sessions = new List<WeakReference<ActFramework>>();
        DatabaseManager database;
        DatabaseImportManager databaseImportManager;

        /// <summary>The maintenance object of the logged-on database: its lock and event log.</summary>
        public DatabaseManager Database => database ?? (database = new DatabaseManager(this));

        public ActDatabase CurrentDatabase => ActDatabase;

        public DatabaseImportManager DatabaseImportManager => databaseImportManager ?? (databaseImportManager = new DatabaseImportManager(this));

        /// <summary>The computer the session runs on.</summary>
        internal string HostName => Environment.MachineName;

        partial void OnLogOn()
        {
            database = null;
            databaseImportManager = null;
            lock (sessions)
            {
                sessions.RemoveAll(w => !w.TryGetTarget(out var f) || f == this);
                sessions.Add(new WeakReference<ActFramework>(this));
            }
        }

        /// <summary>The logged-on sessions of a database.</summary>
        internal static IEnumerable<ActFramework> OpenSessions(Store.Database store)
        {
            lock (sessions)
                return sessions.Select(w => w.TryGetTarget(out var f) ? f : null).Where(f => f != null && f.IsLoggedOn && f.Store == store).ToList();
        }

        /// <summary>The one settings row of a database.</summary>
        static Store.Row Settings(Store.Database store)
        {
            var table = store.Table("DATABASE_SETTINGS");
            lock (store.Sync)
                return table.Rows.FirstOrDefault() ?? table.Insert(Guid.NewGuid());
        }

        /// <summary>
        /// Creates a database: its .pad file, its store with the given user as administrator, and
        /// its settings. Returns the .pad file's full name.
        /// </summary>
        public string CreateActDatabase(string databaseName, string folder, bool shared, string userName, string password, bool overwrite, Multilanguage.Currency currency)
        {
            var padFile = Act.Framework.Store.Database.PadFile(databaseName);
            if (!overwrite && File.Exists(padFile))
                throw new IOException(string.Format("The database '{0}' already exists.", databaseName));

            var store = Act.Framework.Store.Database.Create(databaseName);
            new XElement("pad", new XAttribute("database", databaseName), new XAttribute("host", "localhost")).Save(padFile);
            lock (store.Sync)
            {
                var users = store.Table("USERS");
                var user = users.Rows.FirstOrDefault(r => string.Equals((string)r["USERNAME"], userName, StringComparison.OrdinalIgnoreCase)) ?? users.Insert(Guid.NewGuid());
                user["USERNAME"] = userName;
                user["PASSWORD"] = password ?? string.Empty;
                user["ROLE"] = "Administrator";
                user["DISPLAYNAME"] = user["DISPLAYNAME"] ?? userName;
                user["ISACTIVE"] = true;

                var settings = Settings(store);
                settings["FOLDER"] = folder;
                settings["SHARED"] = shared;
                settings["CURRENCY"] = currency?.Code;
                settings["CULTURE"] = CultureInfo.CurrentCulture.Name;
            }
            return padFile;
        }

        /// <summary>Logs on to the database that a .pad file names.</summary>
        public void LogOn(string padFile, string userName, string password)
        {
            var pad = XElement.Load(padFile);
            LogOn(userName, password, (string)pad.Attribute("host") ?? "localhost", (string)pad.Attribute("database"));
        }

        /// <summary>Runs the current thread under the culture the database was created with.</summary>
        public void SetCurrentThreadCultureToDBCulture()
        {
            var culture = Settings(Store)["CULTURE"] as string;
            if (!string.IsNullOrEmpty(culture))
                Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
        }

        /// <summary>Records the database's name in its settings.</summary>
        public void SetRelevantDBSettings(string databaseName)
        {
            Settings(Store)["NAME"] = databaseName;
        }

        /// <summary>The database's currency; without one set, that of the current culture (or region).</summary>
        public Multilanguage.Currency Currency
        {
            get
            {
                var code = Settings(Store)["CURRENCY"] as string;
                return (code == null ? null : new Multilanguage.CurrencyCollection().Currencies.FirstOrDefault(c => c.Code == code))
                    ?? Multilanguage.Currency.FromCulture(CultureInfo.CurrentCulture)
                    ?? new Multilanguage.Currency(RegionInfo.CurrentRegion, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Writes the database to a zip file: its .pad file and one JSON file per table. A failure is
        /// kept in lastException and thrown.
        /// </summary>
        public void BackupDatabase(string fileName, string password, CompressionType compression, IEnumerable<string> supplementalFiles, DatabaseBackupType backupType, bool overwrite, ref Exception lastException)
        {
            lastException = null;
            try
            {
                using (var file = new FileStream(fileName, overwrite ? FileMode.Create : FileMode.CreateNew))
                using (var zip = new ZipArchive(file, ZipArchiveMode.Create))
                {
                    var padFile = Act.Framework.Store.Database.PadFile(Store.Name);
                    zip.CreateEntryFromFile(padFile, Path.GetFileName(padFile));
                    foreach (var extra in supplementalFiles ?? Enumerable.Empty<string>())
                        zip.CreateEntryFromFile(extra, Path.GetFileName(extra));
                    lock (Store.Sync)
                    {
                        foreach (var table in Store.Tables)
                        {
                            using (var writer = new StreamWriter(zip.CreateEntry(table.Name + ".json").Open()))
                                writer.Write(JsonConvert.SerializeObject(table.Rows.Select(r => new { r.ID, r.Values })));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                lastException = e;
                throw;
            }
        }
    }
}
