using System;

namespace act.web.api.models.Analytics
{
    /// <summary>The opportunities a sales rep won in the period: their number and totals.</summary>
    public class SalesByRep
    {
        public Guid? UserID { get; set; }

        public string UserName { get; set; }

        public int Count { get; set; }

        public decimal Total { get; set; }

        public decimal WeightedTotal { get; set; }
    }
}
