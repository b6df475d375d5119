using System.Collections.Generic;
using act.web.api.models.Activities;

namespace act.web.api.models.ActivityWithContacts
{
    /// <summary>A recurring series with contacts to create before it is saved.</summary>
    public class ActivitySeriesWithContacts : ActivitySeries
    {
        public List<ActivityNewEmbeddedContact> NewContacts { get; set; }
    }
}
