using System;

namespace act.web.api.models.Analytics
{
    /// <summary>The average days opportunities spent at a stage.</summary>
    public class TimeInStage
    {
        public Guid StageID { get; set; }

        public string StageName { get; set; }

        public string ProcessName { get; set; }

        public int Count { get; set; }

        public double AverageDays { get; set; }
    }
}
