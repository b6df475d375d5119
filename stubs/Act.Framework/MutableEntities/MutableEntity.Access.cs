// Stand-in for the CRM engine's record access: a record's access type and the users and teams that may see it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Act.Framework.MutableEntities
{
    public abstract partial class MutableEntity
    {
        public AccessType AccessType
        {
            get => (AccessType)((int?)Row["ACCESSTYPE"] ?? 0);
            set => Row["ACCESSTYPE"] = (int)value;
        }

        /// <summary>The ids of the record's accessors; empty when no list was set.</summary>
        internal Guid[] AccessorIDs
        {
            get => Row["ACCESSORS"] as Guid[] ?? new Guid[0];
            set => Row["ACCESSORS"] = value;
        }

        /// <summary>Limited: the record has its own accessor list, and the team of every user is not on it.</summary>
        public bool IsLimitedAccess()
        {
            var ids = AccessorIDs;
            return ids.Length > 0 && !ids.Contains(Accessor.AllUsersTeamID);
        }
    }

    public abstract partial class MutableEntityManager
    {
        /// <summary>Every user and team of the database.</summary>
        public Accessor[] GetAccessors()
        {
            lock (Framework.Store.Sync)
            {
                var accessors = new List<Accessor> { GetAccessorAdminTeam(), GetAccessorAllUsersTeam() };
                accessors.AddRange(Framework.Store.Table("TEAM").Rows.Select(r => new Accessor(r.ID, AccessorType.Team, (string)r["NAME"])));
                accessors.AddRange(Framework.Store.Table("USERS").Rows.Select(r => new Accessor(r.ID, AccessorType.User, Users.User.NameOf(r))));
                return accessors.ToArray();
            }
        }

        /// <summary>The users and teams with these ids.</summary>
        public Accessor[] GetAccessors(params Guid[] ids)
        {
            var all = GetAccessors();
            return (ids ?? new Guid[0]).Select(id => all.FirstOrDefault(a => a.guid == id)).Where(a => a != null).ToArray();
        }

        /// <summary>The users and teams that may see the record.</summary>
        public Accessor[] GetAccessors(MutableEntity entity) => GetAccessors(entity.AccessorIDs);

        /// <summary>Sets the record's accessor list; Update stores it.</summary>
        public void SetAccessors(MutableEntity entity, Accessor[] accessors)
            => entity.AccessorIDs = (accessors ?? new Accessor[0]).Where(a => a != null).Select(a => a.guid).Distinct().ToArray();

        public Accessor GetAccessorAdminTeam() => new Accessor(Accessor.AdminTeamID, AccessorType.Team, "Administrators");

        public Accessor GetAccessorAllUsersTeam() => new Accessor(Accessor.AllUsersTeamID, AccessorType.Team, "All Users");

        /// <summary>The first user of the administrator role.</summary>
        public Accessor GetAccessorAdminUser()
        {
            lock (Framework.Store.Sync)
            {
                var row = Framework.Store.Table("USERS").Rows.FirstOrDefault(r => string.Equals((string)r["ROLE"], "Administrator", StringComparison.OrdinalIgnoreCase));
                return row == null ? null : new Accessor(row.ID, AccessorType.User, Users.User.NameOf(row));
            }
        }

        /// <summary>A field by its column, with or without its table's name before it ("TBL_CONTACT.FULLNAME").</summary>
        public MutableEntityFieldDescriptor GetMutableEntityFieldDescriptor(string name, bool byColumn)
            => GetField(name.Substring(name.LastIndexOf('.') + 1));
    }
}
