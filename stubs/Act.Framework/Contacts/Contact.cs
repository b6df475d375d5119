// Stand-in for the CRM engine's contact: a row of the CONTACT table, its company link (COMPANYID
// and the company's name in COMPANYNAME), its primary contact when it is a secondary one
// (PRIMARYCONTACTID), and its links to opportunities.
using System;
using System.Linq;
using Act.Framework.MutableEntities;
using Act.Shared.Collections;

namespace Act.Framework.Contacts
{
    public partial class Contact : MutableEntity, IData
    {
        internal Contact(ContactManager manager, Store.Row row) : base(manager, row) { }

        ContactManager Contacts => (ContactManager)Manager;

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

        public string RecordManager => (string)Row["RECORDMANAGER"];

        public Guid RecordManagerID => (Guid?)Row["MANAGEUSERID"] ?? Guid.Empty;

        public void SetRecordManager(Users.User user)
        {
            Row["MANAGEUSERID"] = user.ID;
            Row["RECORDMANAGER"] = user.DisplayName;
        }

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
            var parts = new[] { "FIRSTNAME", "MIDDLENAME", "LASTNAME" }.Select(c => Row[c] as string).ToArray();
            if (string.IsNullOrWhiteSpace(FullName))
            {
                if (parts.Any(p => !string.IsNullOrWhiteSpace(p)))
                    FullName = string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
                return;
            }
            if (!string.IsNullOrWhiteSpace(parts[0]) || !string.IsNullOrWhiteSpace(parts[2]))
                return;
            var words = FullName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Row["FIRSTNAME"] = words[0];
            if (words.Length > 1)
                Row["LASTNAME"] = words[words.Length - 1];
            if (words.Length > 2)
                Row["MIDDLENAME"] = string.Join(" ", words.Skip(1).Take(words.Length - 2));
        }

        public override void Update()
        {
            lock (Manager.Framework.Store.Sync)
            {
                if (IsNew && Row["CREATEUSERID"] == null)
                {
                    Row["CREATEUSERID"] = Manager.Framework.CurrentUser.ID;
                    if (Row["MANAGEUSERID"] == null)
                        SetRecordManager(Manager.Framework.CurrentUser);
                }
                Row["EDITUSERID"] = Manager.Framework.CurrentUser.ID;
                ParseName();
                base.Update();
            }
        }
    }
}
