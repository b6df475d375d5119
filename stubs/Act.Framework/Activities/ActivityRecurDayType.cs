// Stand-in for the CRM engine's recurrence day kinds: how the day of an occurrence is named.
namespace Act.Framework.Activities
{
    public enum ActivityRecurDayType
    {
        ByDayNumber,
        ByDayOfWeek,
        ByTypedDay,
        ByBusinessWeekday
    }
}
