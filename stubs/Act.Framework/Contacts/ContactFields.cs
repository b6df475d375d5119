// Stand-in for the CRM engine's contact name fields: the parts of a contact's full name.
using System;
using System.Linq;

namespace Act.Framework.Contacts
{
    public partial class ContactFields
    {
        readonly Contact contact;

        internal ContactFields(Contact contact)
        {
            this.contact = contact;
        }

        /// <summary>
        /// Sets the name parts; each given part must be found in the full name. An empty full name
        /// is made of the parts.
        /// </summary>
        public void SetNameParts(string fullName, string firstName, string middleName, string lastName)
        {
            if (string.IsNullOrWhiteSpace(fullName))
                fullName = string.Join(" ", new[] { firstName, middleName, lastName }.Where(p => !string.IsNullOrWhiteSpace(p)));
            foreach (var part in new[] { firstName, middleName, lastName })
                if (part != null && (fullName ?? string.Empty).IndexOf(part, StringComparison.OrdinalIgnoreCase) < 0)
                    throw new ArgumentException(string.Format("'{0}' is not part of the name '{1}'.", part, fullName));
            contact.Row["FULLNAME"] = fullName;
            if (firstName != null) contact.Row["FIRSTNAME"] = firstName;
            if (middleName != null) contact.Row["MIDDLENAME"] = middleName;
            if (lastName != null) contact.Row["LASTNAME"] = lastName;
        }
    }
}
