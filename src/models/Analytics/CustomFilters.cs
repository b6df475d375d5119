using System;

namespace act.web.api.models.Analytics
{
    /// <summary>
    /// The filters of a dashboard query over opportunities: a date range on the date DateType
    /// names, the users, process types, stages, pick-list items and statuses listed, a probability
    /// and an amount comparison (a value and an operation such as "gt"), whether to leave out
    /// private records, and whether values are weighted (ValueType).
    /// </summary>
    public class CustomFilters
    {
        public DateTime? Start { get; set; }

        public DateTime? End { get; set; }

        public int? DateType { get; set; }

        public int? ValueType { get; set; }

        public string[] TypeIds { get; set; }

        public string[] UserIds { get; set; }

        public string[] StageIds { get; set; }

        public string[] PickListItemIds { get; set; }

        public string[] Statuses { get; set; }

        public int? ProbabilityValue { get; set; }

        public string ProbabilityOperation { get; set; }

        public decimal? AmountValue { get; set; }

        public string AmountOperation { get; set; }

        public bool? OmitPrivate { get; set; }
    }
}
