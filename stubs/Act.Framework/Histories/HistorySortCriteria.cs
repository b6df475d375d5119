// Stand-in for the CRM engine's history sort key: a history field and a direction.
using System.ComponentModel;
using Act.Shared.Collections;

namespace Act.Framework.Histories
{
    public partial class HistorySortCriteria : SortCriteria
    {
        public HistorySortCriteria(HistoryFieldDescriptor field, ListSortDirection direction) : base(field, direction) { }
    }
}
