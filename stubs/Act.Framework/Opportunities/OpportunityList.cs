// Stand-in for the CRM engine's opportunity list: the opportunities a query found, in its order.
using System.Collections.Generic;
using Act.Shared.Collections;

namespace Act.Framework.Opportunities
{
    public partial class OpportunityList : List<IData>
    {
        public OpportunityList() { }

        public OpportunityList(IEnumerable<Opportunity> opportunities) : base(opportunities) { }

        public new Opportunity this[int index] => (Opportunity)base[index];
    }
}
