// Stand-in for the CRM engine's opportunity product: an OPPORTUNITY_PRODUCT row, a product line of one opportunity.
using System;
using System.Linq;
using Act.Shared.Collections;

namespace Act.Framework.Opportunities
{
    public partial class OpportunityProduct : MutableEntities.MutableEntity, IData
    {
        internal OpportunityProduct(Products.OpportunityProductManager manager, Store.Row row) : base(manager, row) { }

        public Guid ProductID
        {
            get => (Guid?)Row["PRODUCTID"] ?? Guid.Empty;
            set => Row["PRODUCTID"] = value == Guid.Empty ? (Guid?)null : value;
        }

        public decimal Quantity
        {
            get => (decimal?)Row["QUANTITY"] ?? 0m;
            set => Row["QUANTITY"] = value;
        }

        public decimal DiscountPrice
        {
            get => (decimal?)Row["DISCOUNTPRICE"] ?? 0m;
            set => Row["DISCOUNTPRICE"] = value;
        }

        public decimal Total
        {
            get => (decimal?)Row["TOTAL"] ?? 0m;
            set => Row["TOTAL"] = value;
        }

        /// <summary>The opportunities the product line belongs to, written by Update when marked changed.</summary>
        public SubEntityFields CustomSubEntityFields { get; } = new SubEntityFields();

        public override void Update()
        {
            lock (Manager.Framework.Store.Sync)
            {
                if (CustomSubEntityFields.HasOpportunitiesChanged)
                {
                    Row["OPPORTUNITYID"] = CustomSubEntityFields.Opportunities?.Cast<Opportunity>().FirstOrDefault()?.ID;
                    CustomSubEntityFields.HasOpportunitiesChanged = false;
                }
                base.Update();
            }
        }

        public partial class SubEntityFields
        {
            public OpportunityList Opportunities { get; set; }
            public bool HasOpportunitiesChanged { get; set; }
        }
    }
}
