// Stand-in for the CRM engine's catalogue product: a PRODUCT row, whose setters write the stored row at once.
using Act.Shared.Collections;

namespace Act.Framework.Opportunities
{
    public partial class Product : MutableEntities.MutableEntity, IData
    {
        internal Product(Products.ProductManager manager, Store.Row row) : base(manager, row) { }

        public string Name
        {
            get => (string)Row["NAME"];
            set => Row["NAME"] = value;
        }

        public string ItemNumber
        {
            get => (string)Row["ITEMNUMBER"];
            set => Row["ITEMNUMBER"] = value;
        }

        public decimal Price
        {
            get => (decimal?)Row["PRICE"] ?? 0m;
            set => Row["PRICE"] = value;
        }

        public decimal Cost
        {
            get => (decimal?)Row["COST"] ?? 0m;
            set => Row["COST"] = value;
        }
    }
}
