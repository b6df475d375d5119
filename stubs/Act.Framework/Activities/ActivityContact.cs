// Stand-in for the CRM engine's contact of an activity: the contact's id, name and e-mail address, and whether it was invited.
using System;
using Act.Framework.Contacts;

namespace Act.Framework.Activities
{
    public partial class ActivityContact
    {
        internal ActivityContact(Contact contact, bool isInvited)
        {
            Key = contact.ID;
            DisplayName = contact.FullName;
            EmailAddress = contact["EMAIL"] as string;
            IsInvited = isInvited;
        }

        public Guid Key { get; }

        public Guid ID => Key;

        public string DisplayName { get; }

        public string EmailAddress { get; }

        public bool IsInvited { get; set; }
    }
}
