// Stand-in for the CRM engine's opportunity product list: the product lines a query found, in its order.
using System.Collections.Generic;
using Act.Shared.Collections;

namespace Act.Framework.Opportunities
{
    public partial class OpportunityProductList : List<IData>
    {
        public OpportunityProductList(IEnumerable<OpportunityProduct> products) : base(products) { }
    }
}
