// Stand-in for the CRM engine's group manager: creates, finds, lists and deletes GROUPS rows and keeps their static contacts.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Contacts;
using Act.Framework.Entities;
using Act.Shared.Collections;

namespace Act.Framework.Groups
{
    public partial class GroupManager : EntityManager
    {
        internal GroupManager(ActFramework framework) : base(framework, RecordType.Group, "GROUPS") { }

        internal GroupList List(IEnumerable<Store.Row> rows) => new GroupList(rows.Select(r => new Group(this, r)));

        /// <summary>A new group; Update stores it.</summary>
        public Group CreateGroup() => new Group(this, new Store.Row(Guid.NewGuid()));

        /// <summary>Deletes the group and its links; its subgroups lose their parent.</summary>
        public void DeleteGroup(Group group)
        {
            lock (Framework.Store.Sync)
            {
                Table.Remove(group.ID);
                foreach (var sub in Table.Rows.Where(r => (Guid?)r["PARENTID"] == group.ID))
                    sub["PARENTID"] = null;
                new Store.Links(Framework.Store, "GROUP_CONTACT").RemoveAll("GROUPID", group.ID);
                new Store.Links(Framework.Store, "OPPORTUNITY_GROUP").RemoveAll("GROUPID", group.ID);
            }
        }

        public GroupList GetGroups(SortCriteria[] sort) => GetGroups(sort, null);

        public GroupList GetGroups(SortCriteria[] sort, IFilterCriteria[] filters)
        {
            lock (Framework.Store.Sync)
                return List(Store.Query.Apply(Table.Rows, filters, sort));
        }

        /// <summary>The groups with these ids, in the order of the sort keys (else of the ids).</summary>
        public GroupList GetGroupsByID(SortCriteria[] sort, params Guid[] ids)
        {
            lock (Framework.Store.Sync)
                return List(Store.Query.Apply((ids ?? new Guid[0]).Distinct().Select(Table.Get).Where(r => r != null), null, sort));
        }

        /// <summary>The groups that hold the contact as a static member.</summary>
        public GroupList GetGroupsByStaticContact(Contact contact, SortCriteria[] sort)
            => GetGroupsByID(sort, new Store.Links(Framework.Store, "GROUP_CONTACT").Get("CONTACTID", contact.ID, "GROUPID"));

        /// <summary>The groups the contact is a member of, statically or by their criteria.</summary>
        public GroupList GetGroupsByContact(Guid contactId, SortCriteria[] sort, IFilterCriteria[] filters)
        {
            var all = GetGroups(sort, filters);
            return new GroupList(all.Where(g => g.GetContacts().Any(c => c.ID == contactId)));
        }

        /// <summary>The groups whose parent is the group.</summary>
        public GroupList GetSubGroups(Group group, SortCriteria[] sort)
        {
            lock (Framework.Store.Sync)
                return List(Store.Query.Apply(Table.Rows.Where(r => (Guid?)r["PARENTID"] == group.ID), null, sort));
        }

        /// <summary>Takes the contact off the removed groups' static members and puts it on the added ones'.</summary>
        public void UpdateContactStaticMembership(Contact contact, GroupList removed, GroupList added)
        {
            var links = new Store.Links(Framework.Store, "GROUP_CONTACT");
            foreach (var group in removed ?? new GroupList())
                links.Remove("GROUPID", group.ID, "CONTACTID", contact.ID);
            foreach (var group in added ?? new GroupList())
                links.Add("GROUPID", group.ID, "CONTACTID", contact.ID);
        }
    }
}
