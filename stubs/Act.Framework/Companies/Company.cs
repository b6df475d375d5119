// Stand-in for the CRM engine's company: a COMPANY row, its parent company, its static contacts (COMPANY_CONTACT) and its opportunity links.
using System;
using System.Linq;
using Act.Framework.Contacts;
using Act.Framework.MutableEntities;
using Act.Shared.Collections;

namespace Act.Framework.Companies
{
    public partial class Company : RecordEntity, IData
    {
        internal Company(CompanyManager manager, Store.Row row) : base(manager, row) { }

        Store.Links StaticContacts => new Store.Links(Manager.Framework.Store, "COMPANY_CONTACT");

        public string Name
        {
            get => (string)Row["NAME"];
            set => Row["NAME"] = value;
        }

        public Guid ParentID => (Guid?)Row["PARENTID"] ?? Guid.Empty;

        public bool HasSubCompanies
        {
            get
            {
                lock (Manager.Framework.Store.Sync)
                    return Manager.Table.Rows.Any(r => (Guid?)r["PARENTID"] == ID);
            }
        }

        /// <summary>0 for a company without a parent, one more for each parent above it.</summary>
        public int HierarchyLevel
        {
            get
            {
                var level = 0;
                var parent = ParentID;
                lock (Manager.Framework.Store.Sync)
                    for (var row = Manager.Table.Get(parent); row != null && level < 100; row = Manager.Table.Get((Guid?)row["PARENTID"] ?? Guid.Empty))
                        level++;
                return level;
            }
        }

        public void SetParent(Company parent) => Row["PARENTID"] = parent.ID;

        public void ClearParent() => Row["PARENTID"] = null;

        /// <summary>The record manager may hand the record on, and so may an administrator.</summary>
        public bool CanChangeRecordManager
            => RecordManagerID == Guid.Empty || RecordManagerID == Manager.Framework.CurrentUser.ID
               || Manager.Framework.CurrentUser.Role == Manager.Framework.Roles.Role_Administrator;

        /// <summary>The company's contacts: its static contacts and the contacts linked to it.</summary>
        public ContactList GetContacts(SortCriteria[] sort)
        {
            var contacts = Manager.Framework.Contacts;
            lock (Manager.Framework.Store.Sync)
            {
                var ids = GetStaticContactIDs().Concat(contacts.Table.Rows.Where(r => (Guid?)r["COMPANYID"] == ID).Select(r => r.ID)).ToArray();
                return contacts.GetContactsByID(sort, ids);
            }
        }

        internal Guid[] GetStaticContactIDs() => StaticContacts.Get("COMPANYID", ID, "CONTACTID");

        public ContactList GetStaticContacts() => Manager.Framework.Contacts.GetContactsByID(null, GetStaticContactIDs());

        public void AppendStaticContacts(ContactList contacts)
        {
            foreach (var contact in contacts ?? new ContactList())
                StaticContacts.Add("COMPANYID", ID, "CONTACTID", contact.ID);
        }

        public void SetStaticContacts(ContactList contacts)
        {
            ClearStaticContacts();
            AppendStaticContacts(contacts);
        }

        public void ClearStaticContacts() => StaticContacts.Remove("COMPANYID", ID, "CONTACTID");

        /// <summary>Links the company to the added opportunities and unlinks it from the removed ones.</summary>
        public void UpdateOpportunities(Guid[] added, Guid[] removed)
        {
            var opportunities = Manager.Framework.Opportunities;
            foreach (var id in (added ?? new Guid[0]).Where(id => opportunities.Table.Get(id) != null))
                opportunities.UpdateLinks(id, "COMPANY", new[] { ID }, null);
            foreach (var id in removed ?? new Guid[0])
                opportunities.UpdateLinks(id, "COMPANY", null, new[] { ID });
        }
    }
}
