/*
 * A flat data holder with no logic. ProductID is nullable, and Quantity is a decimal, so
 * fractional quantities fit beside the int Count.
 */
using System;

namespace act.web.api.models.Analytics
{
    /// <summary>A product on open opportunities: quantity and totals.</summary>
    public class ForecastByProduct
    {
        public Guid? ProductID { get; set; }

        public string ProductName { get; set; }

        public int Count { get; set; }

        public decimal Quantity { get; set; }

        public decimal Total { get; set; }

        public decimal WeightedTotal { get; set; }
    }
}
