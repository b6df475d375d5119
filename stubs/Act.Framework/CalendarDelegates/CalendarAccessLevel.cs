// Stand-in for the CRM engine's calendar access levels: what a delegate may do on a grantor's calendar.
namespace Act.Framework.CalendarDelegates
{
    public enum CalendarAccessLevel
    {
        Full
    }
}
