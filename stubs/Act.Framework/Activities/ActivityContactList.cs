// Stand-in for the CRM engine's contacts of an activity; the activity saves them on Update.
using System.Collections.Generic;
using Act.Framework.Contacts;

namespace Act.Framework.Activities
{
    public partial class ActivityContactList : List<ActivityContact>
    {
        internal ActivityContactList() { }

        internal ActivityContactList(IEnumerable<ActivityContact> contacts) : base(contacts) { }

        public void Add(Contact contact) => Add(new ActivityContact(contact, false));
    }
}
