using System;
using Act.Framework;
using Act.SDK.Mapping;

namespace act.web.api.models.Activities
{
    /// <summary>A recurring series of tasks: its id, the length of each occurrence and its recurrence.</summary>
    [MapHint("Activities", RecordType.Activity)]
    public class ActivitySeries : BaseActivity<ActivitySeries>
    {
        Guid id;
        TimeSpan duration;

        [FieldMap("ActivityId")]
        public Guid ID { get => id; set { id = value; ChangedProperties.Add(nameof(ID)); } }

        public TimeSpan Duration { get => duration; set { duration = value; ChangedProperties.Add(nameof(Duration)); } }
    }
}
