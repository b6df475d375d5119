// Stand-in for the CRM engine's history type of a custom activity type: name, description, clear kind and whether it is the default.
namespace Act.Framework.Histories
{
    public partial class BareCustomHistoryType
    {
        public BareCustomHistoryType(HistoryType historyType)
            : this(historyType.Name, historyType.Description, historyType.ClearType, historyType.IsDefault) { }

        public BareCustomHistoryType(string name, string description, HistoryClearType clearType, bool isDefault)
        {
            Name = name;
            Description = description;
            ClearType = clearType;
            IsDefault = isDefault;
        }

        public string Name { get; }

        public string Description { get; }

        public HistoryClearType ClearType { get; }

        public bool IsDefault { get; }
    }
}
