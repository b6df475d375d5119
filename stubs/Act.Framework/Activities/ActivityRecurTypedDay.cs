// Stand-in for the CRM engine's typed days: any day, a weekday or a weekend day of the month.
namespace Act.Framework.Activities
{
    public enum ActivityRecurTypedDay
    {
        Day,
        Weekday,
        WeekendDay
    }
}
