// Stand-in for the CRM engine's change scope: a change of a recurring activity applies to one occurrence or to the series.
namespace Act.Framework.Activities
{
    public enum RecurringChangeOption
    {
        ThisEventOnly,
        EntireSeries
    }
}
