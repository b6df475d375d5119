namespace act.web.api.models.Histories
{
    /// <summary>A memo element of a history; the site names it in an import only.</summary>
    public class HistoryElementMemo
    {
    }
}
