using System;

namespace act.web.api.models.Analytics
{
    /// <summary>A product on opportunities won in the period: quantity and totals.</summary>
    public class SalesByProduct
    {
        public Guid? ProductID { get; set; }

        public string ProductName { get; set; }

        public int Count { get; set; }

        public decimal Quantity { get; set; }

        public decimal Total { get; set; }

        public decimal WeightedTotal { get; set; }
    }
}
