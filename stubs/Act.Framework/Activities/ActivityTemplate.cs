// Stand-in for the CRM engine's new activity: a new activity of the current user that Update adds to the ACTIVITY table.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Act.Framework.Activities
{
    public partial class ActivityTemplate : Activity
    {
        /// <summary>The columns a copy does not take over from its original.</summary>
        internal static readonly HashSet<string> OwnColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            nameof(ActivityField.ActivityId), nameof(ActivityField.OccurSequence), "RECURSOURCEACTIVITYID", "OCCURDATE", "SERIESSTART",
            "CREATEUSERID", "CREATEDATE", "EDITDATE", "ISCLEARED", "ISALARMCLEARED", "ISDELETED"
        };

        internal ActivityTemplate(ActivityManager manager) : this(manager, Guid.NewGuid()) { }

        ActivityTemplate(ActivityManager manager, Guid id) : base(manager, new Store.Row(id))
        {
            var user = manager.Framework.CurrentUser.ID;
            Row[nameof(ActivityField.ActivityId)] = id;
            Row[nameof(ActivityField.OccurSequence)] = 0;
            Row["CREATEUSERID"] = user;
            Row["ORGANIZEUSERID"] = user;
            Row["ACCESSORID"] = user;
            Row["ACTIVITYTYPEID"] = manager.GetActivityTypes(false).FirstOrDefault()?.ActivityTypeId;
            Row["PRIORITYID"] = manager.GetActivityPriorities(false).FirstOrDefault()?.Id;
            Row["RECURSOURCEACTIVITYID"] = Guid.Empty;
            foreach (var flag in new[] { "ISPRIVATE", "ISTIMELESS", "ISALARMED", "ISALARMCLEARED", "ISCLEARED" })
                Row[flag] = false;
            StartTime = DateTime.Now;
            EndTime = StartTime;
        }

        /// <summary>Whether each contact gets an activity of its own; this stand-in keeps one shared activity.</summary>
        public bool InsertSeparateActivityPerContact { get; set; }
    }
}
