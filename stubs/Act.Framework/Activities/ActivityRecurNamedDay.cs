// Stand-in for the CRM engine's days of the week, numbered as System.DayOfWeek.
namespace Act.Framework.Activities
{
    public enum ActivityRecurNamedDay
    {
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday
    }
}
