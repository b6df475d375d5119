using System;

namespace act.web.api.models.Analytics
{
    /// <summary>The open opportunities of a sales rep: their number and totals.</summary>
    public class ForecastByRep
    {
        public Guid? UserID { get; set; }

        public string UserName { get; set; }

        public int Count { get; set; }

        public decimal Total { get; set; }

        public decimal WeightedTotal { get; set; }
    }
}
