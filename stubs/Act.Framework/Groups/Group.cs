// Stand-in for the CRM engine's group: a GROUPS row, its parent, its static contacts (GROUP_CONTACT), its criteria and its opportunity links.
using System;
using System.Linq;
using Act.Framework.Contacts;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Shared.Collections;

namespace Act.Framework.Groups
{
    public partial class Group : RecordEntity, IData
    {
        internal Group(GroupManager manager, Store.Row row) : base(manager, row) { }

        Store.Links StaticContacts => new Store.Links(Manager.Framework.Store, "GROUP_CONTACT");

        public string Name
        {
            get => (string)Row["NAME"];
            set => Row["NAME"] = value;
        }

        public Guid ParentID => (Guid?)Row["PARENTID"] ?? Guid.Empty;

        public void SetParent(Group parent) => Row["PARENTID"] = parent.ID;

        public void ClearParent() => Row["PARENTID"] = null;

        /// <summary>The record manager may hand the record on, and so may an administrator.</summary>
        public bool CanChangeRecordManager
            => RecordManagerID == Guid.Empty || RecordManagerID == Manager.Framework.CurrentUser.ID
               || Manager.Framework.CurrentUser.Role == Manager.Framework.Roles.Role_Administrator;

        /// <summary>The group's criteria; none makes a static group.</summary>
        public Criteria[] GetCriteria() => Row["CRITERIA"] as Criteria[] ?? new Criteria[0];

        public void SetCriteria(Criteria[] criteria) => Row["CRITERIA"] = criteria ?? new Criteria[0];

        internal Guid[] GetStaticContactIDs() => StaticContacts.Get("GROUPID", ID, "CONTACTID");

        public ContactList GetContacts() => GetContacts(null);

        /// <summary>The group's members: its static contacts and the contacts that meet its criteria.</summary>
        public ContactList GetContacts(SortCriteria[] sort)
        {
            var contacts = Manager.Framework.Contacts;
            var criteria = GetCriteria();
            lock (Manager.Framework.Store.Sync)
            {
                var ids = GetStaticContactIDs();
                if (criteria.Length > 0)
                    ids = ids.Concat(Store.Query.Apply(contacts.Table.Rows.Where(r => r["PRIMARYCONTACTID"] == null), criteria).Select(r => r.ID)).ToArray();
                return contacts.GetContactsByID(sort, ids);
            }
        }

        public ContactList GetStaticContacts() => Manager.Framework.Contacts.GetContactsByID(null, GetStaticContactIDs());

        public void AppendStaticContacts(ContactList contacts)
        {
            foreach (var contact in contacts ?? new ContactList())
                StaticContacts.Add("GROUPID", ID, "CONTACTID", contact.ID);
        }

        public void SetStaticContacts(ContactList contacts)
        {
            ClearStaticContacts();
            AppendStaticContacts(contacts);
        }

        public void ClearStaticContacts() => StaticContacts.Remove("GROUPID", ID, "CONTACTID");

        /// <summary>Links the group to the added opportunities and unlinks it from the removed ones.</summary>
        public void UpdateOpportunities(Guid[] added, Guid[] removed)
        {
            var opportunities = Manager.Framework.Opportunities;
            foreach (var id in (added ?? new Guid[0]).Where(id => opportunities.Table.Get(id) != null))
                opportunities.UpdateLinks(id, "GROUP", new[] { ID }, null);
            foreach (var id in removed ?? new Guid[0])
                opportunities.UpdateLinks(id, "GROUP", null, new[] { ID });
        }
    }
}
