// Stand-in for the CRM engine's contact: a CONTACT row, its company link, its primary contact when secondary, its opportunity links, and its position from its business city.
using System;
using System.Linq;
using Act.Framework.MutableEntities;
using Act.Shared.Collections;

namespace Act.Framework.Contacts
{
    public partial class Contact : RecordEntity, IData
    {
        internal Contact(ContactManager manager, Store.Row row) : base(manager, row) { }

        public string FullName
        {
            get => (string)Row["FULLNAME"];
            set => Row["FULLNAME"] = value;
        }

        /// <summary>The company's name as the contact shows it.</summary>
        public string Company
        {
            get => (string)Row["COMPANYNAME"];
            set => Row["COMPANYNAME"] = value;
        }

        /// <summary>The id of the linked company; empty when the contact has none.</summary>
        public Guid CompanyID => (Guid?)Row["COMPANYID"] ?? Guid.Empty;

        public bool IsUser => (bool?)Row["ISUSER"] ?? false;

        public ContactType ContactType => IsUser ? ContactType.User : ContactType.Text;

        public ContactFields ContactFields => new ContactFields(this);

        /// <summary>Links the contact to the company and shows the company's name.</summary>
        public void SetCompanyLink(Companies.Company company)
        {
            Row["COMPANYID"] = company.ID;
            Row["COMPANYNAME"] = company.Name;
        }

        /// <summary>Unlinks the company; the contact keeps the name as text.</summary>
        public void ClearCompanyLink() => Row["COMPANYID"] = null;

        /// <summary>Links the contact to the added opportunities and unlinks it from the removed ones.</summary>
        public void UpdateOpportunities(Guid[] added, Guid[] removed)
        {
            var opportunities = Manager.Framework.Opportunities;
            foreach (var id in (added ?? new Guid[0]).Where(id => opportunities.Table.Get(id) != null))
                opportunities.UpdateLinks(id, "CONTACT", new[] { ID }, null);
            foreach (var id in removed ?? new Guid[0])
                opportunities.UpdateLinks(id, "CONTACT", null, new[] { ID });
        }

        /// <summary>
        /// The name parser: a contact without a full name gets one made of its name parts, and a
        /// contact with a full name but no first and last name gets them from the full name.
        /// </summary>
        void ParseName()
        {
            if (string.IsNullOrWhiteSpace(FullName))
            {
                var joined = new ContactName(null) { FirstName = Row["FIRSTNAME"] as string, MiddleName = Row["MIDDLENAME"] as string, LastName = Row["LASTNAME"] as string }.FullName;
                if (joined.Length > 0)
                    FullName = joined;
                return;
            }
            if (!string.IsNullOrWhiteSpace(Row["FIRSTNAME"] as string) || !string.IsNullOrWhiteSpace(Row["LASTNAME"] as string))
                return;
            var name = new ContactName(FullName);
            Row["FIRSTNAME"] = name.FirstName;
            Row["LASTNAME"] = name.LastName ?? Row["LASTNAME"];
            Row["MIDDLENAME"] = name.MiddleName ?? Row["MIDDLENAME"];
        }

        /// <summary>The geocoder: a contact is placed at the known place of its business city, and has no position when the city is not known.</summary>
        void Locate()
        {
            var place = Manager.Framework.Store.Seed.Places.FirstOrDefault(p => string.Equals(p.City, Row["BUSINESS_CITY"] as string, StringComparison.OrdinalIgnoreCase));
            Row["LATITUDE"] = place?.Latitude;
            Row["LONGITUDE"] = place?.Longitude;
        }

        public override void Update()
        {
            lock (Manager.Framework.Store.Sync)
            {
                ParseName();
                Locate();
                base.Update();
            }
        }
    }
}
