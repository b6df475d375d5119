// Stand-in for the CRM engine's contact web info: the link groups kept for contacts.
using Act.Framework.MutableEntities;

namespace Act.Framework.Contacts
{
    public partial class ContactURLs : MutableEntityURLs
    {
        public ContactURLs(object preferences, string entity, ContactManager manager) : base(preferences, entity, manager) { }
    }
}
