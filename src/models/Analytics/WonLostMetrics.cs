namespace act.web.api.models.Analytics
{
    /// <summary>The opportunities won or lost in the period: their number and total.</summary>
    public class WonLostMetrics
    {
        public string Status { get; set; }

        public int Count { get; set; }

        public decimal Total { get; set; }
    }
}
