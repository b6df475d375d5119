using System.Collections.Generic;
using act.web.api.models.Activities;

namespace act.web.api.models.ActivityWithContacts
{
    /// <summary>A task occurrence with contacts to create before it is saved.</summary>
    public class ActivityOccurrenceWithContacts : ActivityOccurrence
    {
        public List<ActivityNewEmbeddedContact> NewContacts { get; set; }
    }
}
