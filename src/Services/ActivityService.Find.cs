using System;
using Act.Framework;
using Act.Framework.Activities;

namespace act.web.api.Services
{
    public partial class ActivityService
    {
        /// <summary>
        /// The rows of an activity. With a date (not DateTime.MinValue) they are narrowed to the
        /// occurrence that the date names; without one they are the activity's saved rows (for a
        /// recurring series, its source).
        /// </summary>
        public static ActivityList Find(Guid id, DateTime date, ActFramework framework)
        {
            if (date == DateTime.MinValue)
            {
                return framework.Activities.GetActivityList(null,
                    new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.ActivityId),
                        Act.Framework.ComparisonFilterCriteria.Operation.Equals, id), DateTime.MinValue, DateTime.MaxValue);
            }

            return framework.Activities.GetActivityInstancesByActivityId(id, date);
        }
    }
}
