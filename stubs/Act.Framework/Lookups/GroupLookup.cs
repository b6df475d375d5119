// Stand-in for the CRM engine's group lookup: the groups a lookup found.
using System;
using Act.Framework.Groups;
using Act.Shared.Collections;

namespace Act.Framework.Lookups
{
    public partial class GroupLookup
    {
        readonly ActFramework framework;

        internal GroupLookup(ActFramework framework, Guid[] ids)
        {
            this.framework = framework;
            IDs = ids;
        }

        internal Guid[] IDs { get; }

        public GroupList GetGroups(SortCriteria[] sort) => framework.Groups.GetGroupsByID(sort, IDs);
    }
}
