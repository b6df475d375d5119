// Stand-in for the CRM engine's users, roles, features and licence.
using System;
using System.Linq;
using Act.Framework.Features;

namespace Act.Framework.Users
{
    public partial class User
    {
        internal readonly Store.Row Row;
        readonly ActFramework framework;

        internal User(ActFramework framework, Store.Row row)
        {
            this.framework = framework;
            Row = row;
        }

        public Guid ID => Row.ID;
        public string UserName => (string)Row["USERNAME"];
        public string DisplayName => (string)Row["DISPLAYNAME"];

        /// <summary>The name the user is shown by: the display name, or else the user name.</summary>
        internal string Name => NameOf(Row);

        internal static string NameOf(Store.Row row) => (string)row["DISPLAYNAME"] ?? (string)row["USERNAME"];
        public Role Role => framework.Roles.Get((string)Row["ROLE"]);
    }

    public partial class Role
    {
        internal Role(string name) { Name = name; }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public partial class Roles
    {
        readonly Store.Database store;

        internal Roles(Store.Database store)
        {
            this.store = store;
        }

        internal Role Get(string name) => new Role(store.Seed.Roles.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase))?.Name ?? name) { Seed = store.Seed };

        public Role Role_Administrator => Get("Administrator");
        public Role Role_Manager => Get("Manager");
        public Role Role_Standard => Get("Standard");
        public Role Role_Restricted => Get("Restricted");
        public Role Role_Browse => Get("Browse");
    }

    public partial class Role
    {
        public override bool Equals(object obj) => obj is Role r && string.Equals(r.Name, Name, StringComparison.OrdinalIgnoreCase);
        public override int GetHashCode() => (Name ?? string.Empty).ToLowerInvariant().GetHashCode();
        public static bool operator ==(Role a, Role b) => Equals(a, b);
        public static bool operator !=(Role a, Role b) => !Equals(a, b);
    }


    /// <summary>The features a role grants, as the seed data's roles list them.</summary>
    public partial class Features
    {
        readonly ActFramework framework;

        internal Features(ActFramework framework)
        {
            this.framework = framework;
        }

        public Feature GetFeature(Guid id) => new Feature(id);

        public bool IsAllowed(Feature feature) => framework.CurrentUser.Role.Holds(feature.ID);
    }
}

namespace Act.Framework
{
    /// <summary>
    /// Stand-in for the licence manager. This installation holds no API subscription, so
    /// isAPIAllowed always answers false.
    /// </summary>
    public partial class LicenseManager
    {
        public bool isAPIAllowed => false;
    }

    /// <summary>Stand-in: there are no remote databases to synchronize with.</summary>
    public partial class SynchronizationManager
    {
        public bool IsFileWatching { get; private set; }

        public void StartFileWatching() => IsFileWatching = true;

        public void StopFileWatching() => IsFileWatching = false;
    }
}
