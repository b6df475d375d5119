/*
 * Answers two look-ups by scanning the whole database: contacts by business e-mail and activities
 * by external id. Each method first builds a set of the wanted keys, dropping blank entries. When
 * none remain, it returns an empty result at once without querying the framework.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Contacts;

namespace act.web.api.Services
{
    /// <summary>
    /// E-mail addresses compare without regard to case or surrounding blanks; external ids compare
    /// exactly. A missing list finds nothing.
    /// </summary>
    public class SyncDataService : ISyncDataService
    {
        public Dictionary<Guid, string> GetContactsByBusinessEmail(IEnumerable<string> emails, ActFramework framework)
        {
            var wanted = new HashSet<string>((emails ?? Enumerable.Empty<string>()).Where(e => !string.IsNullOrWhiteSpace(e)).Select(e => e.Trim()), StringComparer.OrdinalIgnoreCase);
            if (wanted.Count == 0)
            {
                return new Dictionary<Guid, string>();
            }

            return framework.Contacts.GetContacts(null)
                            .Select(contact => new { contact.ID, Email = (contact["EMAIL"] as string)?.Trim() })
                            .Where(c => c.Email != null && wanted.Contains(c.Email))
                            .ToDictionary(c => c.ID, c => c.Email);
        }

        public string[] GetExistingExternalIds(IEnumerable<string> externalIds, ActFramework framework)
        {
            var wanted = new HashSet<string>((externalIds ?? Enumerable.Empty<string>()).Where(id => !string.IsNullOrEmpty(id)));
            if (wanted.Count == 0)
            {
                return new string[0];
            }

            // Null filters with a MinValue-to-MaxValue range take every activity. Ids compare
            // exactly because this set uses the default comparer.
            var synced = new HashSet<string>(framework.Activities.GetActivityList(null, (IActivityFilterCriteria[])null, DateTime.MinValue, DateTime.MaxValue)
                                                      .Select(activity => activity.ExternalId)
                                                      .Where(id => id != null));
            // Each id appears at most once even if the caller passed it twice, since wanted is a
            // set.
            return wanted.Where(synced.Contains).ToArray();
        }
    }
}
