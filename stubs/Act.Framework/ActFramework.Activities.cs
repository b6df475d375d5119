// Stand-in for the CRM engine's ActFramework: the activity, calendar delegation and team managers.
using Act.Framework.Activities;
using Act.Framework.CalendarDelegates;
using Act.Framework.Teams;

namespace Act.Framework
{
    public partial class ActFramework
    {
        ActivityManager activities;
        CalendarDelegateManager calendarDelegates;
        TeamManager teams;

        public ActivityManager Activities => activities ?? (activities = new ActivityManager(this));

        public CalendarDelegateManager CalendarDelegates => calendarDelegates ?? (calendarDelegates = new CalendarDelegateManager(this));

        public TeamManager Teams => teams ?? (teams = new TeamManager(this));
    }
}
