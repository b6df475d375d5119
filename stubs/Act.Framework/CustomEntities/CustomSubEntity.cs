// Stand-in for the CRM engine's custom record: a row of a custom entity's table, its fields, audit values and linked records.
using System;
using System.Collections;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.Store;

namespace Act.Framework.CustomEntities
{
    public partial class CustomSubEntity : MutableEntity
    {
        internal CustomSubEntity(MutableEntityManager manager, Row row, string entityName) : base(manager, row)
        {
            EntityName = entityName;
            Fields = new CustomEntityFields(this);
        }

        public string EntityName { get; }

        public CustomEntityFields Fields { get; }

        public DateTime Created => (DateTime?)Row["CREATEDATE"] ?? DateTime.MinValue;

        public DateTime LastModified => (DateTime?)Row["EDITDATE"] ?? DateTime.MinValue;

        public string LastEditor => (string)Row["EDITUSERNAME"];

        public string RecordCreator => (string)Row["CREATEUSERNAME"];

        public string RecordManager => (string)Row["MANAGERUSERNAME"];

        public IEnumerable GetCompanies() => Manager.Framework.Companies.GetCompaniesByID(null, LinkColumns.Get(Row, LinkColumns.Companies));

        public IEnumerable GetContacts() => Manager.Framework.Contacts.GetContactsByID(null, LinkColumns.Get(Row, LinkColumns.Contacts));

        public IEnumerable GetGroups() => Manager.Framework.Groups.GetGroupsByID(null, LinkColumns.Get(Row, LinkColumns.Groups));

        public IEnumerable GetOpportunities() => Manager.Framework.Opportunities.GetOpportunitiesByID(null, LinkColumns.Get(Row, LinkColumns.Opportunities));

        public void SetCompanies(CompanyList companies) => LinkColumns.Set(Row, LinkColumns.Companies, companies?.Select(c => c.ID));

        public void SetContacts(ContactList contacts) => LinkColumns.Set(Row, LinkColumns.Contacts, contacts?.Select(c => c.ID));

        public void SetGroups(GroupList groups) => LinkColumns.Set(Row, LinkColumns.Groups, groups?.Select(g => g.ID));

        public void SetOpportunities(OpportunityList opportunities) => LinkColumns.Set(Row, LinkColumns.Opportunities, opportunities?.Cast<Opportunity>().Select(o => o.ID));

        public override void Update()
        {
            lock (Manager.Framework.Store.Sync)
            {
                var user = Manager.Framework.CurrentUser;
                if (Row["CREATEUSERNAME"] == null)
                    Row["CREATEUSERNAME"] = user.Name;
                if (Row["MANAGERUSERNAME"] == null)
                    Row["MANAGERUSERNAME"] = user.Name;
                Row["EDITUSERNAME"] = user.Name;
                base.Update();
            }
        }
    }
}
