using System;
using Act.Framework;
using Act.SDK.Mapping;
using act.web.api.models.Attachments;

namespace act.web.api.models.Activities
{
    /// <summary>
    /// One occurrence of a task: its id (the activity id, and for an occurrence of a recurring
    /// series the date as MMddyyyy), the series it belongs to, its organizer and its clear state.
    /// </summary>
    [MapHint("Activities", RecordType.Activity)]
    public class ActivityOccurrence : BaseActivity<ActivityOccurrence>
    {
        string id;
        Guid activityId, recurSourceActivityId, organizerId;
        bool isCleared;
        Attachment attachment;

        public string ID { get => id; set { id = value; ChangedProperties.Add(nameof(ID)); } }

        [FieldMap("ActivityId")]
        public Guid ActivityID { get => activityId; set { activityId = value; ChangedProperties.Add(nameof(ActivityID)); } }

        [FieldMap("RecurSourceActivityId")]
        public Guid RecurSourceActivityId { get => recurSourceActivityId; set { recurSourceActivityId = value; ChangedProperties.Add(nameof(RecurSourceActivityId)); } }

        public Guid OrganizerId { get => organizerId; set { organizerId = value; ChangedProperties.Add(nameof(OrganizerId)); } }

        [FieldMap("IsCleared")]
        public bool IsCleared { get => isCleared; set { isCleared = value; ChangedProperties.Add(nameof(IsCleared)); } }

        public Attachment Attachment { get => attachment; set { attachment = value; ChangedProperties.Add(nameof(Attachment)); } }
    }
}
