using System;

namespace act.web.api.models.Analytics
{
    /// <summary>One period: the revenue and cost of the products won in it.</summary>
    public class PeriodicRevenueAndCost
    {
        public DateTime PeriodStart { get; set; }

        public DateTime PeriodEnd { get; set; }

        public decimal Revenue { get; set; }

        public decimal Cost { get; set; }
    }
}
