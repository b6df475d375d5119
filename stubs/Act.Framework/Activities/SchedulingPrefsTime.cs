// Stand-in for the CRM engine's scheduling times (a duration or reminder lead, in minutes); None for no time.
namespace Act.Framework.Activities
{
    public enum SchedulingPrefsTime
    {
        None = 0
    }
}
