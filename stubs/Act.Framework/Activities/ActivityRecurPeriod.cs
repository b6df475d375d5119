// Stand-in for the CRM engine's recurrence periods: how often a recurring activity repeats.
namespace Act.Framework.Activities
{
    public enum ActivityRecurPeriod
    {
        Never,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }
}
