// Stand-in for the CRM engine's standard activity priorities, by their ids in the priority list.
namespace Act.Framework.Activities
{
    public enum StandardActivityPriority
    {
        Low = 0,
        Medium = 1,
        High = 2
    }
}
