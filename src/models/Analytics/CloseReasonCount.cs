namespace act.web.api.models.Analytics
{
    /// <summary>The opportunities closed for one reason: their number and total.</summary>
    public class CloseReasonCount
    {
        public string Reason { get; set; }

        public int Count { get; set; }

        public decimal Total { get; set; }
    }
}
