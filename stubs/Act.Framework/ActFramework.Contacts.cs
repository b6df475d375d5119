// Stand-in for the CRM engine's session: its contact, company and group managers.
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;

namespace Act.Framework
{
    public partial class ActFramework
    {
        ContactManager contacts;
        CompanyManager companies;
        GroupManager groups;

        public ContactManager Contacts => contacts ?? (contacts = new ContactManager(this));

        public CompanyManager Companies => companies ?? (companies = new CompanyManager(this));

        public GroupManager Groups => groups ?? (groups = new GroupManager(this));
    }
}
