// Stand-in for the CRM engine's activity manager, continued: clearing an activity and recording the history of the result.
using System;
using System.Linq;
using Act.Framework.CalendarDelegates;
using Act.Framework.Histories;

namespace Act.Framework.Activities
{
    public partial class ActivityManager
    {
        /// <summary>
        /// The history that clearing the activity records for all its contacts, filled from the
        /// activity and not yet saved; null when the activity has no contacts to share it.
        /// </summary>
        public History GetSharedHistoryForActivityInstance(Activity activity)
        {
            if (activity.GetActivityContactsFromDB().Count == 0)
                return null;
            var history = Framework.Histories.CreateHistory();
            history.Regarding = activity.Regarding;
            history.Details = activity.Details;
            history.StartTime = activity.StartTime;
            history.EndTime = activity.EndTime;
            history.IsPrivate = activity.IsPrivate;
            history.HistoryType = Framework.Histories.GetHistoryTypes(activity.Type, true, false).FirstOrDefault(t => t.IsDefault);
            return history;
        }

        public void ClearActivity(Activity activity, CalendarDelegateGrantor grantor, HistoryType historyType, bool isPrivate, DateTime startTime, DateTime endTime, string details)
        {
            var history = Framework.Histories.CreateHistory();
            history.Regarding = activity.Regarding;
            history.HistoryType = historyType;
            history.IsPrivate = isPrivate;
            history.StartTime = startTime;
            history.EndTime = endTime;
            history.Details = details;
            history.Attachment = activity.Attachment;
            ClearActivity(activity, grantor, history);
        }

        /// <summary>Marks the activity cleared and saves the history, linked to the activity's records, for the grantor.</summary>
        public void ClearActivity(Activity activity, CalendarDelegateGrantor grantor, History history)
        {
            if (grantor == null)
                throw new ArgumentNullException(nameof(grantor));
            history.ContactList = Framework.Contacts.GetContactsByID(null, activity.GetActivityContactsFromDB().Select(c => c.Key).ToArray());
            history.CompanyList = activity.GetCompaniesFromDB();
            history.GroupList = activity.GetGroupsFromDB();
            history.OpportunityList = activity.GetOpportunitiesFromDB();
            history.ActivityID = activity.ActivityId;
            history.CreateUserID = Framework.CurrentUser.ID;
            history.ManageUserID = grantor.Key;
            history.Update();
            activity.IsCleared = true;
            activity.Save(false);
        }
    }
}
