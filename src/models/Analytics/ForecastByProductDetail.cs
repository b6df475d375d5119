/*
 * A flat data holder with no logic, one row per pair of opportunity and product.
 */
using System;

namespace act.web.api.models.Analytics
{
    /// <summary>A product line of an open opportunity.</summary>
    public class ForecastByProductDetail
    {
        public Guid OpportunityID { get; set; }

        public string OpportunityName { get; set; }

        /// <summary>
        /// Only the product id is nullable; OpportunityID always holds a value.
        /// </summary>
        public Guid? ProductID { get; set; }

        public string ProductName { get; set; }

        public decimal Quantity { get; set; }

        public decimal Total { get; set; }

        public int Probability { get; set; }

        public decimal WeightedTotal { get; set; }

        /// <summary>
        /// Both close dates are nullable, so either may be absent.
        /// </summary>
        public DateTime? EstimatedCloseDate { get; set; }

        public DateTime? ActualCloseDate { get; set; }

        public string RecordManager { get; set; }
    }
}
