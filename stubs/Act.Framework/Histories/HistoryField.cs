// Stand-in for the CRM engine's history fields: the fixed fields of a history, each a HISTORY column named after the field.
namespace Act.Framework.Histories
{
    public enum HistoryField
    {
        HistoryID,
        HistoryType,
        Regarding,
        Details,
        StartTime,
        EndTime,
        CreateDate,
        EditDate
    }
}
