// Stand-in for the CRM engine's calendar delegation: each user works on the own calendar and on the activities they organize or created.
using System;
using Act.Framework.Activities;

namespace Act.Framework.CalendarDelegates
{
    public partial class CalendarDelegateManager
    {
        readonly ActFramework framework;

        internal CalendarDelegateManager(ActFramework framework)
        {
            this.framework = framework;
        }

        /// <summary>The grantor for a user id; null when no user has it.</summary>
        public CalendarDelegateGrantor GetCalendarDelegateGrantorByAccessorId(Guid accessorId)
        {
            Store.Row user;
            lock (framework.Store.Sync)
                user = framework.Store.Table("USERS").Get(accessorId);
            return user == null ? null : new CalendarDelegateGrantor(user.ID, (string)user["DISPLAYNAME"]);
        }

        /// <summary>The current user as the grantor of the own calendar.</summary>
        public CalendarDelegateGrantor UserAsDelegationGrantor() => GetCalendarDelegateGrantorByAccessorId(framework.CurrentUser.ID);

        /// <summary>
        /// The grantors through whom the current user may change the activity: its organizer,
        /// when the current user is its organizer, accessor or creator.
        /// </summary>
        public CalendarDelegateGrantor[] GetCalendarDelegateGrantorsByActivity(Activity activity, CalendarAccessLevel accessLevel)
        {
            var me = framework.CurrentUser.ID;
            var organizer = activity.OrganizeUserId;
            bool allowed = organizer == me || activity.AccessorId == me || activity.CreateUserId == me;
            var grantor = allowed ? GetCalendarDelegateGrantorByAccessorId(organizer) : null;
            return grantor == null ? new CalendarDelegateGrantor[0] : new[] { grantor };
        }
    }
}
