using System;

namespace act.web.api.models.Analytics
{
    /// <summary>One period: the total won in it and the weighted total of the open opportunities expected to close in it.</summary>
    public class PeriodicActualAndPredictedRevenue
    {
        public DateTime PeriodStart { get; set; }

        public DateTime PeriodEnd { get; set; }

        public decimal Actual { get; set; }

        public decimal Predicted { get; set; }
    }
}
