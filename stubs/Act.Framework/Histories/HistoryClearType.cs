// Stand-in for the CRM engine's clear kinds of a history type: what clearing an activity with it records.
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
