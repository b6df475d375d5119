// Stand-in for the CRM engine's clear kinds of a history type: what clearing an activity with it
// records (completed, not completed, another result, or a customized activity's own).
namespace Act.Framework.Histories
{
    public enum HistoryClearType
    {
        None,
        Completed,
        NotComplete,
        Custom,

        Central = None,
        Group = Completed,
        NotCompleted = NotComplete,
        CustomizedActivity = Custom
    }
}
