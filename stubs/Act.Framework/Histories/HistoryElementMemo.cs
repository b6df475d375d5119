// Stand-in for the CRM engine's history memo element, which the site names in an import only.
namespace Act.Framework.Histories
{
    public partial class HistoryElementMemo
    {
    }
}
