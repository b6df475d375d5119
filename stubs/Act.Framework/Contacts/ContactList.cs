// Stand-in for the CRM engine's contact list: the contacts a query found, in its order, and the fields the list shows.
using System.Collections.Generic;
using Act.Framework.MutableEntities;

namespace Act.Framework.Contacts
{
    public partial class ContactList : List<Contact>
    {
        public ContactList() { }

        public ContactList(IEnumerable<Contact> contacts) : base(contacts) { }

        public List<MutableEntityFieldDescriptor> FieldDescriptors { get; } = new List<MutableEntityFieldDescriptor>();
    }
}
