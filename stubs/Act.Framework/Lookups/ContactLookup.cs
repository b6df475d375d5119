// Stand-in for the CRM engine's contact lookup: the contacts a lookup found.
using System;
using Act.Framework.Contacts;
using Act.Shared.Collections;

namespace Act.Framework.Lookups
{
    public partial class ContactLookup
    {
        readonly ActFramework framework;

        internal ContactLookup(ActFramework framework, Guid[] ids)
        {
            this.framework = framework;
            IDs = ids;
        }

        internal Guid[] IDs { get; }

        public ContactList GetContacts(SortCriteria[] sort) => framework.Contacts.GetContactsByID(sort, IDs);
    }
}
