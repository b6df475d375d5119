using System;

namespace act.web.api.models.Contacts
{
    /// <summary>
    /// The body of a request that links or unlinks contacts: their ids.
    /// </summary>
    public class ContactListRequest
    {
        public Guid[] Contacts { get; set; }
    }
}
