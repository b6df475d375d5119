// Stand-in for the CRM engine's database: one in-memory store per (server, database), shared by the process and seeded from seed.json.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Act.Framework.Store
{
    internal sealed class Database
    {
        static readonly ConcurrentDictionary<string, Database> open = new ConcurrentDictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
        readonly ConcurrentDictionary<string, Table> tables = new ConcurrentDictionary<string, Table>(StringComparer.OrdinalIgnoreCase);

        Database(string name, SeedData seed)
        {
            Name = name;
            Seed = seed;
            Schema = seed.RecordTypes.ToDictionary(r => r.Name, r => r, StringComparer.OrdinalIgnoreCase);
            foreach (var user in seed.Users)
            {
                var row = Table("USERS").Insert(user.ID == Guid.Empty ? Guid.NewGuid() : user.ID);
                row["USERNAME"] = user.Name;
                row["PASSWORD"] = user.Password;
                row["ROLE"] = user.Role;
                row["DISPLAYNAME"] = user.DisplayName ?? user.Name;
                row["ISACTIVE"] = true;
                // The user's own contact record ("my record") has the user's ID.
                var contact = Table("CONTACT").Insert(row.ID);
                contact["FULLNAME"] = row["DISPLAYNAME"];
                contact["ISUSER"] = true;
                contact["CREATEDATE"] = DateTime.UtcNow;
                row["CONTACTID"] = row.ID;
            }
            foreach (var country in seed.PhoneCountries)
            {
                var row = Table("PHONE_COUNTRY").Insert(Guid.NewGuid());
                row["NAME"] = country.Name;
                row["COUNTRYCODE"] = country.CountryCode;
                foreach (var format in country.Masks)
                {
                    var mask = Table("PHONE_MASK").Insert(Guid.NewGuid());
                    mask["MASKTEXT"] = format;
                    mask["COUNTRYID"] = row.ID;
                    mask["ISACTIVE"] = true;
                    mask["ISDEFAULT"] = format == country.Masks[0];
                }
            }
            foreach (var preference in seed.Preferences)
            {
                var row = Table("PREFERENCES").Insert(Guid.NewGuid());
                row["USERID"] = Guid.Empty;
                row["NAME"] = preference.Key;
                row["VALUE"] = preference.Value;
            }
            foreach (var link in seed.WebInfo)
            {
                var row = Table("WEBINFO").Insert(Guid.NewGuid());
                row["ENTITY"] = link.Entity;
                row["GROUPNAME"] = link.Group;
                row["NAME"] = link.Name;
                row["URL"] = link.Url;
            }
        }

        public string Name { get; }
        public SeedData Seed { get; }
        public Dictionary<string, RecordTypeSeed> Schema { get; }
        public object Sync { get; } = new object();

        public Table Table(string name) => tables.GetOrAdd(name, n => new Table(n));
        public IEnumerable<Table> Tables => tables.Values;

        /// <summary>The install folder that the registry names, as the site finds it.</summary>
        public static string InstallPath
        {
            get
            {
                var key = Registry.LocalMachine.OpenSubKey(@"Software\Act\Install");
                return key?.GetValue("InstallPath")?.ToString();
            }
        }

        public static string PadFile(string database) => Path.Combine(InstallPath ?? ".", "PadFiles", database + ".pad");

        /// <summary>A database exists when its .pad file does; its store is seeded on first open.</summary>
        public static Database Open(string server, string database)
        {
            if (string.IsNullOrEmpty(database) || !File.Exists(PadFile(database)))
                throw new DatabaseNotFoundException(string.Format("Database '{0}' was not found on server '{1}'.", database, server));
            return open.GetOrAdd(database, n => new Database(n, SeedData.Load()));
        }

        public static Database Create(string database)
        {
            File.WriteAllText(PadFile(database), string.Format("<pad database=\"{0}\" />", database));
            return open.GetOrAdd(database, n => new Database(n, SeedData.Load()));
        }
    }

    internal sealed class Table
    {
        readonly ConcurrentDictionary<Guid, Row> rows = new ConcurrentDictionary<Guid, Row>();

        public Table(string name) { Name = name; }

        public string Name { get; }
        public IEnumerable<Row> Rows => rows.Values.OrderBy(r => r.Sequence);

        public Row Insert(Guid id)
        {
            var row = new Row(id);
            rows[id] = row;
            return row;
        }

        public void Put(Row row) => rows[row.ID] = row;
        public Row Get(Guid id) => rows.TryGetValue(id, out var row) ? row : null;
        public bool Remove(Guid id) => rows.TryRemove(id, out _);
    }

    /// <summary>A record: its field values keyed by column name.</summary>
    internal sealed class Row
    {
        static long sequence;

        public Row(Guid id)
        {
            ID = id;
            Sequence = System.Threading.Interlocked.Increment(ref sequence);
        }

        public Guid ID { get; }
        public long Sequence { get; }
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string column]
        {
            get => Values.TryGetValue(column, out var v) ? v : null;
            set => Values[column] = value;
        }

        public Row Copy(Guid id)
        {
            var row = new Row(id);
            foreach (var v in Values) row.Values[v.Key] = v.Value;
            return row;
        }
    }

    internal class SeedData
    {
        public List<UserSeed> Users { get; set; } = new List<UserSeed>();
        public List<RoleSeed> Roles { get; set; } = new List<RoleSeed>();
        public List<FeatureSeed> Features { get; set; } = new List<FeatureSeed>();
        public List<FeatureSetSeed> FeatureSets { get; set; } = new List<FeatureSetSeed>();
        public List<RecordTypeSeed> RecordTypes { get; set; } = new List<RecordTypeSeed>();

        /// <summary>The user-defined record types (custom entities), each with the record types it links to (Parents).</summary>
        public List<RecordTypeSeed> CustomEntities { get; set; } = new List<RecordTypeSeed>();
        public List<TypeSeed> ActivityTypes { get; set; } = new List<TypeSeed>();
        public List<TypeSeed> HistoryTypes { get; set; } = new List<TypeSeed>();
        public List<TypeSeed> NoteTypes { get; set; } = new List<TypeSeed>();

        /// <summary>The contacts that demo data adds.</summary>
        public List<DemoContactSeed> DemoContacts { get; set; } = new List<DemoContactSeed>();

        /// <summary>The sales processes a new database has, each with its stages in order.</summary>
        public List<ProcessSeed> Processes { get; set; } = new List<ProcessSeed>();

        /// <summary>The number of contacts the database is licensed for; 0 for no limit.</summary>
        public int ContactLimit { get; set; }
        public List<TypeSeed> ActivityPriorities { get; set; } = new List<TypeSeed>();

        /// <summary>The web-info links a new database has, by record type and group.</summary>
        public List<WebInfoSeed> WebInfo { get; set; } = new List<WebInfoSeed>();

        /// <summary>The known places by city, with their position, that a contact's business address is located by.</summary>
        public List<PlaceSeed> Places { get; set; } = new List<PlaceSeed>();

        /// <summary>The countries phone numbers are shown for, each with its masks, the default first.</summary>
        public List<PhoneCountrySeed> PhoneCountries { get; set; } = new List<PhoneCountrySeed>();

        /// <summary>The database-wide preferences a new database has, name to value.</summary>
        public Dictionary<string, string> Preferences { get; set; } = new Dictionary<string, string>();

        public static SeedData Load()
        {
            var file = Path.Combine(Database.InstallPath ?? ".", "seed.json");
            return JsonConvert.DeserializeObject<SeedData>(File.ReadAllText(file));
        }
    }

    internal class UserSeed
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Password { get; set; }
        public string Role { get; set; }
    }

    internal class DemoContactSeed
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
    }

    internal class PlaceSeed
    {
        public string City { get; set; }
        public decimal Latitude { get; set; }
        public decimal Longitude { get; set; }
    }

    internal class PhoneCountrySeed
    {
        public string Name { get; set; }
        public int CountryCode { get; set; }
        public List<string> Masks { get; set; } = new List<string>();
    }

    internal class WebInfoSeed
    {
        public string Entity { get; set; }
        public string Group { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }

    internal class RoleSeed
    {
        public string Name { get; set; }
        public List<Guid> Features { get; set; } = new List<Guid>();
    }

    internal class RecordTypeSeed
    {
        public string Name { get; set; }
        public string Table { get; set; }
        public List<FieldSeed> Fields { get; set; } = new List<FieldSeed>();

        /// <summary>For a custom entity: the record types its records link to (Company, Contact, Group, Opportunity).</summary>
        public List<string> Parents { get; set; } = new List<string>();
    }

    internal partial class FieldSeed
    {
        public string Column { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public bool AllowEmpty { get; set; } = true;
        public bool Custom { get; set; }
        public string PickList { get; set; }
    }

    internal class TypeSeed
    {
        public int ID { get; set; }
        public string Name { get; set; }

        /// <summary>For a history type: the activity type it records, or -1 for none.</summary>
        public int ActivityTypeID { get; set; }

        /// <summary>For a history type: what clearing with it records, and whether it is its activity type's default.</summary>
        public Histories.HistoryClearType ClearType { get; set; }
        public bool IsDefault { get; set; }
    }
}
