// Stand-in for the CRM engine's opportunity: its linked contacts and groups as sorted lists.
using System.Linq;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Shared.Collections;

namespace Act.Framework.Opportunities
{
    public partial class Opportunity
    {
        /// <summary>The linked contacts, in the order of the sort keys.</summary>
        public ContactList GetContacts(SortCriteria[] sort)
        {
            var contacts = Manager.Framework.Contacts;
            lock (Manager.Framework.Store.Sync)
                return contacts.List(Store.Query.Apply(Linked("CONTACT").Select(contacts.Table.Get).Where(r => r != null), null, sort));
        }

        /// <summary>The linked groups, in the order of the sort keys.</summary>
        public GroupList GetGroups(SortCriteria[] sort) => Manager.Framework.Groups.GetGroupsByID(sort, Linked("GROUP"));
    }
}
