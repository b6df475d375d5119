/*
 * A flat data holder for one won opportunity of a rep, with the same properties as
 * ForecastByRepDetail and PipelineOpportunity.
 */
using System;

namespace act.web.api.models.Analytics
{
    /// <summary>An opportunity a sales rep won in the period.</summary>
    public class SalesByRepDetail
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        public string Status { get; set; }

        public Guid? StageID { get; set; }

        public string StageName { get; set; }

        public Guid? ProcessID { get; set; }

        public string ProcessName { get; set; }

        public int Probability { get; set; }

        public decimal Total { get; set; }

        public decimal WeightedTotal { get; set; }

        public DateTime? EstimatedCloseDate { get; set; }

        public DateTime? ActualCloseDate { get; set; }

        /// <summary>
        /// Reason is a free string even on a won row; nothing here restricts it.
        /// </summary>
        public string Reason { get; set; }

        public Guid? RecordManagerID { get; set; }

        public string RecordManager { get; set; }
    }
}
