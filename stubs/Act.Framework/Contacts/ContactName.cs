// Stand-in for the CRM engine's contact name: a full name split into its parts (first word first name, last word last name, the words between middle name), each of which may then be set.
using System;
using System.Linq;

namespace Act.Framework.Contacts
{
    public partial class ContactName
    {
        public ContactName(string fullName)
        {
            var words = (fullName ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0)
                FirstName = words[0];
            if (words.Length > 1)
                LastName = words[words.Length - 1];
            if (words.Length > 2)
                MiddleName = string.Join(" ", words.Skip(1).Take(words.Length - 2));
        }

        public string FirstNamePrefix { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public string Suffix { get; set; }

        public string Salutation { get; set; }

        /// <summary>The parts that are set, joined by blanks.</summary>
        public string FullName => string.Join(" ", new[] { FirstNamePrefix, FirstName, MiddleName, LastName, Suffix }.Where(p => !string.IsNullOrWhiteSpace(p)));
    }
}
