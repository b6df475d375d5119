// Stand-in for the CRM engine's product manager: the catalogue (PRODUCT rows) and the opportunities' product lines (OPPORTUNITY_PRODUCT rows).
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Opportunities;
using Act.Shared.Collections;

namespace Act.Framework.Products
{
    public partial class ProductManager
    {
        public bool ProductExists(string name)
        {
            lock (Framework.Store.Sync)
                return Table.Rows.Any(r => string.Equals((string)r["NAME"], name, StringComparison.OrdinalIgnoreCase));
        }

        public Product CreateProduct(string name, string itemNumber, decimal price, decimal cost)
        {
            var product = new Product(this, new Store.Row(Guid.NewGuid())) { Name = name, ItemNumber = itemNumber, Price = price, Cost = cost };
            product.Update();
            return product;
        }

        public ProductList GetProducts() => GetProducts(null);

        /// <summary>The catalogue in the order of the sort keys.</summary>
        public ProductList GetProducts(SortCriteria[] sort)
        {
            lock (Framework.Store.Sync)
                return new ProductList(Store.Query.Apply(Table.Rows, null, sort).Select(r => new Product(this, r)));
        }

        public void DeleteProducts(Product[] products)
        {
            lock (Framework.Store.Sync)
                foreach (var product in products ?? new Product[0])
                    Table.Remove(product.ID);
        }

        public OpportunityProduct[] GetOpportunityProduct(Guid id) => GetOpportunityProducts(new[] { id });

        public OpportunityProduct[] GetOpportunityProducts(Guid[] ids)
        {
            lock (Framework.Store.Sync)
                return (ids ?? new Guid[0]).Select(OpportunityProductManager.Table.Get).Where(r => r != null)
                                           .Select(r => new OpportunityProduct(OpportunityProductManager, r)).ToArray();
        }

        /// <summary>Unlinks a product line from its catalogue product.</summary>
        public void ClearOpportunityProductRelation(OpportunityProduct product) => product.ProductID = Guid.Empty;
    }

    public partial class OpportunityProductManager
    {
        /// <summary>A new product line; Update stores it.</summary>
        public OpportunityProduct CreateCustomEntity() => new OpportunityProduct(this, new Store.Row(Guid.NewGuid()));

        internal IEnumerable<Store.Row> RowsOf(Guid opportunityId)
        {
            lock (Framework.Store.Sync)
                return Table.Rows.Where(r => (Guid?)r["OPPORTUNITYID"] == opportunityId).ToList();
        }

        internal OpportunityProductList List(IEnumerable<Store.Row> rows) => new OpportunityProductList(rows.Select(r => new OpportunityProduct(this, r)));
    }
}
