// Stand-in for the CRM engine's product list: the catalogue products a query found, in its order.
using System.Collections.Generic;
using Act.Shared.Collections;

namespace Act.Framework.Opportunities
{
    public partial class ProductList : List<IData>
    {
        public ProductList(IEnumerable<Product> products) : base(products) { }
    }
}
