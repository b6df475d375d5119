// Stand-in for the CRM engine's history type, continued: its description, clear kind and whether it is its activity type's default.
namespace Act.Framework.Histories
{
    public partial class HistoryType
    {
        public string Description { get; internal set; }

        public HistoryClearType ClearType { get; internal set; }

        public bool IsDefault { get; internal set; }
    }
}
