// Stand-in for the CRM engine's contact manager: finding contacts by their e-mail address.
using System;
using System.Linq;

namespace Act.Framework.Contacts
{
    public partial class ContactManager
    {
        /// <summary>The ids of the contacts whose e-mail address is this one (ignoring case).</summary>
        Guid[] GetContactsByEmailAddress(string emailAddress)
        {
            lock (Framework.Store.Sync)
                return Table.Rows.Where(r => !string.IsNullOrEmpty(emailAddress) && string.Equals((string)r["EMAIL"], emailAddress.Trim(), StringComparison.OrdinalIgnoreCase))
                                 .Select(r => r.ID).ToArray();
        }
    }
}
