// Stand-in for the CRM engine's accessors: the users and teams that may see a record, and a record's access types.
using System;

namespace Act.Framework.MutableEntities
{
    public enum AccessorType
    {
        User,
        Team,

        Assoc_Accessor_To_User = User,
        Assoc_Accessor_To_Org = Team
    }

    public enum AccessType
    {
        Public,
        Private,
        AllUsers,
        LimitedAccess,
        Open,
        Admin
    }

    public partial class Accessor
    {
        /// <summary>The team of the administrators and the team of every user, which every database has.</summary>
        internal static readonly Guid AdminTeamID = new Guid("a3f1c2d4-0b5e-4c6f-8d7a-9e0b1c2d3e01");
        internal static readonly Guid AllUsersTeamID = new Guid("a3f1c2d4-0b5e-4c6f-8d7a-9e0b1c2d3e02");

        internal Accessor(Guid id, AccessorType accessorType, string name)
        {
            guid = id;
            AccessorType = accessorType;
            Name = name;
        }

        public AccessorType AccessorType { get; }

        public string Name { get; }
    }
}
