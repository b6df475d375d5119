/*
 * A flat data holder. Unlike the opportunity rows, StageID and ProcessID are not nullable, so each
 * row names a stage of a process.
 */
using System;

namespace act.web.api.models.Analytics
{
    /// <summary>The opportunities at one stage: their number and totals.</summary>
    public class OpportunityStageCount
    {
        public Guid StageID { get; set; }

        public string StageName { get; set; }

        public Guid ProcessID { get; set; }

        public string ProcessName { get; set; }

        /// <summary>
        /// Number is kept apart from Count, and nothing here relates them.
        /// </summary>
        public int Number { get; set; }

        public int Count { get; set; }

        public decimal Total { get; set; }

        public decimal WeightedTotal { get; set; }
    }
}
