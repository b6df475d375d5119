// Stand-in for the CRM engine's field triggers: what a field starts when it changes, gains or loses focus.
namespace Act.Framework.Database
{
    public enum TriggerType
    {
        None,
        ActivitySeries
    }
}
