// Stand-in for the CRM engine's history list: the histories a query found, in its order, with their
// ids at the same positions in Keys.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Shared.Collections;

namespace Act.Framework.Histories
{
    public partial class HistoryList : List<IData>
    {
        public HistoryList() { }

        public HistoryList(IEnumerable<History> histories) : base(histories) { }

        public Guid[] Keys => this.Cast<History>().Select(h => h.ID).ToArray();

        public new History this[int index] => (History)base[index];
    }
}
