// Stand-in for the CRM engine's task list restriction: every occurrence (Basic), or only the first pending occurrence of each series.
namespace Act.Framework.Activities
{
    public enum FirstInstanceRestriction
    {
        Basic,
        OngoingPendingTasks
    }
}
