// Stand-in for the CRM engine's history list: the histories a query found, in its order, with their ids at the same positions in Keys.
using System.Collections.Generic;
using Act.Framework.MutableEntities;

namespace Act.Framework.Histories
{
    public partial class HistoryList : LinkedEntityList<History>
    {
        public HistoryList(IEnumerable<History> histories) : base(histories) { }
    }
}
