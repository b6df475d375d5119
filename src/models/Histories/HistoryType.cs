using Act.SDK.Mapping;

namespace act.web.api.models.Histories
{
    /// <summary>The type of a history, as the history shows it: its number and name.</summary>
    [MapHint]
    public class HistoryType : MetaData.TypeCodes.HistoryType
    {
    }
}
