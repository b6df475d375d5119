namespace act.web.api.Controllers
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Filter criteria for pipeline analytics queries. The scalar filters are nullable, so a value
    /// that was not supplied stays null.
    /// </summary>
    public class AnalyticsPipeline
    {
        public DateTime? Start { get; set; }
        public DateTime? End { get; set; }
        public int? DateType { get; set; }
        public int? ValueType { get; set; }
        public int? ProbabilityValue { get; set; }
        public string probabilityOperation { get; set; }
        public decimal? AmountValue { get; set; }
        public string AmountOperation { get; set; }
        public bool? OmitPrivate { get; set; }
        public List<string> TypeIds { get; set; }
        public List<string> UserIds { get; set; }
        public List<string> StageIds { get; set; }
        public List<string> PickListItemIds { get; set; }
        public List<string> Statuses { get; set; }

        /// <summary>
        /// A new instance starts with empty lists rather than null lists.
        /// </summary>
        public AnalyticsPipeline()
        {
            this.TypeIds = new List<string>();
            this.UserIds = new List<string>();
            this.StageIds = new List<string>();
            this.PickListItemIds = new List<string>();
            this.Statuses = new List<string>();
        }
    }
}
