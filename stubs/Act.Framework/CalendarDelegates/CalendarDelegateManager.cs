// Stand-in for the CRM engine's calendar delegation: each user works on the own calendar; the
// CALENDARDELEGATE table (GRANTORID, DELEGATEID, ACCESSLEVEL) lets a delegate work on another's.
using System;
using System.Collections.Generic;
using System.Linq;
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
        /// The grantors through whom the current user may change the activity with the access
        /// level: its organizer, when the current user organizes or created it or is the
        /// organizer's delegate at that level.
        /// </summary>
        public CalendarDelegateGrantor[] GetCalendarDelegateGrantorsByActivity(Activity activity, CalendarAccessLevel accessLevel)
        {
            var me = framework.CurrentUser.ID;
            var organizer = activity.OrganizeUserId;
            bool allowed = organizer == me || activity.AccessorId == me || activity.CreateUserId == me;
            if (!allowed)
                lock (framework.Store.Sync)
                    allowed = framework.Store.Table("CALENDARDELEGATE").Rows.Any(r => r["GRANTORID"] as Guid? == organizer && r["DELEGATEID"] as Guid? == me
                                                                                        && (r["ACCESSLEVEL"] as CalendarAccessLevel? ?? CalendarAccessLevel.ReadOnly) >= accessLevel);
            var grantor = allowed ? GetCalendarDelegateGrantorByAccessorId(organizer) : null;
            return grantor == null ? new CalendarDelegateGrantor[0] : new[] { grantor };
        }
    }
}
