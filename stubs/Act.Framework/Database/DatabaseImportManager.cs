// Stand-in for the CRM engine's import manager: adds the seed data's demo contacts to the database, and removes them again.
using System;
using System.Linq;

namespace Act.Framework.Database
{
    public partial class DatabaseImportManager
    {
        readonly ActFramework framework;

        internal DatabaseImportManager(ActFramework framework)
        {
            this.framework = framework;
        }

        Store.Row StatusRow
        {
            get
            {
                var table = framework.Store.Table("DEMODATA");
                lock (framework.Store.Sync)
                    return table.Rows.FirstOrDefault() ?? table.Insert(Guid.NewGuid());
            }
        }

        public DDStatusType DemoDataStatus => StatusRow["STATUS"] as DDStatusType? ?? DDStatusType.Nothing;

        /// <summary>
        /// Adds the demo contacts, created at the given time, and marks them as demo data. False
        /// when demo data is already there.
        /// </summary>
        public bool CreateDemoData(string language, DateTime? created)
        {
            if (DemoDataStatus == DDStatusType.Created)
                return false;
            var when = created ?? DateTime.UtcNow;
            foreach (var demo in framework.Store.Seed.DemoContacts)
            {
                var contact = framework.Contacts.CreateContact();
                contact.Row["FIRSTNAME"] = demo.FirstName;
                contact.Row["LASTNAME"] = demo.LastName;
                contact.Row["FULLNAME"] = demo.FirstName + " " + demo.LastName;
                contact.Row["COMPANYNAME"] = demo.Company;
                contact.Row["EMAIL"] = (demo.FirstName + "." + demo.LastName + "@example.com").ToLowerInvariant();
                contact.Row["CREATEDATE"] = when;
                contact.Row["EDITDATE"] = when;
                contact.Row["ISDEMODATA"] = true;
                contact.Update();
            }
            var status = StatusRow;
            status["STATUS"] = DDStatusType.Created;
            status["LANGUAGE"] = language;
            return true;
        }

        /// <summary>Removes the contacts marked as demo data. False when there is none.</summary>
        public bool DeleteDemoData()
        {
            if (DemoDataStatus != DDStatusType.Created)
                return false;
            var table = framework.Store.Table("CONTACT");
            foreach (var row in table.Rows.Where(r => r["ISDEMODATA"] as bool? == true).ToList())
                table.Remove(row.ID);
            StatusRow["STATUS"] = DDStatusType.Deleted;
            return true;
        }
    }
}
