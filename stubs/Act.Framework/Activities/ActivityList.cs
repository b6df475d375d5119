// Stand-in for the CRM engine's list of activities (stored activities or occurrences).
using System.Collections.Generic;

namespace Act.Framework.Activities
{
    public partial class ActivityList : List<Activity>
    {
        public ActivityList() { }

        public ActivityList(IEnumerable<Activity> activities) : base(activities) { }
    }
}
