// Stand-in for the CRM engine's contact manager: creates, finds, lists and deletes CONTACT rows; secondary contacts are listed under their primary one.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Entities;
using Act.Framework.MutableEntities;
using Act.Shared.Collections;

namespace Act.Framework.Contacts
{
    public partial class ContactManager : EntityManager
    {
        internal ContactManager(ActFramework framework) : base(framework, RecordType.Contact, "CONTACT") { }

        internal ContactList List(IEnumerable<Store.Row> rows) => new ContactList(rows.Select(r => new Contact(this, r)));

        IEnumerable<Store.Row> Primaries => Table.Rows.Where(r => r["PRIMARYCONTACTID"] == null);

        /// <summary>A new contact; Update stores it.</summary>
        public Contact CreateContact() => new Contact(this, new Store.Row(Guid.NewGuid()));

        /// <summary>A new secondary contact of the primary one, with its company; Update stores it.</summary>
        public Contact CreateSecondaryContact(Contact primary)
        {
            var contact = CreateContact();
            contact.Row["PRIMARYCONTACTID"] = primary.ID;
            contact.Row["COMPANYID"] = primary.Row["COMPANYID"];
            contact.Row["COMPANYNAME"] = primary.Row["COMPANYNAME"];
            return contact;
        }

        public ContactList GetSecondaryContacts(SortCriteria[] sort, Contact primary)
        {
            lock (Framework.Store.Sync)
                return List(Store.Query.Apply(Table.Rows.Where(r => (Guid?)r["PRIMARYCONTACTID"] == primary.ID), null, sort));
        }

        /// <summary>Makes the secondary contact a contact of its own.</summary>
        public void PromoteSecondaryContact(Contact contact)
        {
            lock (Framework.Store.Sync)
            {
                contact.Row["PRIMARYCONTACTID"] = null;
                contact.Update();
            }
        }

        /// <summary>Deletes the contact, its secondary contacts and its links.</summary>
        public void DeleteContact(Contact contact)
        {
            lock (Framework.Store.Sync)
            {
                foreach (var secondary in Table.Rows.Where(r => (Guid?)r["PRIMARYCONTACTID"] == contact.ID).ToList())
                    Table.Remove(secondary.ID);
                Table.Remove(contact.ID);
                new Store.Links(Framework.Store, "COMPANY_CONTACT").RemoveAll("CONTACTID", contact.ID);
                new Store.Links(Framework.Store, "GROUP_CONTACT").RemoveAll("CONTACTID", contact.ID);
                new Store.Links(Framework.Store, "OPPORTUNITY_CONTACT").RemoveAll("CONTACTID", contact.ID);
            }
        }

        public ContactList GetContacts(SortCriteria[] sort) => GetContacts(sort, null);

        public ContactList GetContacts(SortCriteria[] sort, IFilterCriteria[] filters)
        {
            lock (Framework.Store.Sync)
                return List(Store.Query.Apply(Primaries, filters, sort));
        }

        /// <summary>The contacts with these ids, in the order of the sort keys (else of the ids).</summary>
        public ContactList GetContactsByID(SortCriteria[] sort, params Guid[] ids)
        {
            lock (Framework.Store.Sync)
                return List(Store.Query.Apply((ids ?? new Guid[0]).Distinct().Select(Table.Get).Where(r => r != null), null, sort));
        }

        /// <summary>The contacts of any of the groups.</summary>
        public ContactList GetContactsFromGroups(Groups.GroupList groups, SortCriteria[] sort)
        {
            var ids = (groups ?? new Groups.GroupList()).SelectMany(g => g.GetContacts().Select(c => c.ID)).ToArray();
            return GetContactsByID(sort, ids);
        }

        /// <summary>
        /// The contacts whose LATITUDE and LONGITUDE lie within radius miles of the point and that
        /// meet the filters, in the order of the sort keys.
        /// </summary>
        public ContactList GetContactsByProximity(SortCriteria[] sort, decimal latitude, decimal longitude, int radius, IFilterCriteria[] filters)
        {
            lock (Framework.Store.Sync)
            {
                var near = Primaries.Where(r => r["LATITUDE"] != null && r["LONGITUDE"] != null
                    && Miles((double)latitude, (double)longitude, Convert.ToDouble(r["LATITUDE"]), Convert.ToDouble(r["LONGITUDE"])) <= radius);
                return List(Store.Query.Apply(near, filters, sort));
            }
        }

        static double Miles(double lat1, double lon1, double lat2, double lon2)
        {
            const double earthRadius = 3958.8;
            double rad(double d) => d * Math.PI / 180;
            var a = Math.Pow(Math.Sin(rad(lat2 - lat1) / 2), 2) + Math.Cos(rad(lat1)) * Math.Cos(rad(lat2)) * Math.Pow(Math.Sin(rad(lon2 - lon1) / 2), 2);
            return 2 * earthRadius * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        /// <summary>The standard (not user-defined) fields of a contact.</summary>
        public MutableEntityFieldDescriptor[] GetPrimaryFieldDescriptors()
            => GetMutableEntityFieldDescriptors().Where(f => !f.IsCustomField).ToArray();

        public MutableEntityFieldDescriptor[] GetContactFieldDescriptors() => GetMutableEntityFieldDescriptors();

        /// <summary>The company the contact is linked to, or null.</summary>
        public Companies.Company GetLinkedCompany(Contact contact)
            => contact.CompanyID == Guid.Empty ? null : Framework.Companies.GetCompaniesByID(null, contact.CompanyID).FirstOrDefault();
    }
}
