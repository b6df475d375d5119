using System;
using System.Collections.Generic;
using Act.Framework;

namespace act.web.api.Services
{
    /// <summary>
    /// Look-ups for an outside sync process: the contacts that have given business e-mail
    /// addresses, and which external ids are already synced.
    /// </summary>
    public interface ISyncDataService
    {
        /// <summary>The contacts whose business e-mail is one of the given addresses: contact id to e-mail.</summary>
        Dictionary<Guid, string> GetContactsByBusinessEmail(IEnumerable<string> emails, ActFramework framework);

        /// <summary>The given external ids that an activity of the database already carries.</summary>
        string[] GetExistingExternalIds(IEnumerable<string> externalIds, ActFramework framework);
    }
}
