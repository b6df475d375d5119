namespace act.web.api.models.Analytics
{
    /// <summary>One key figure of a KPI group.</summary>
    public class KpiData
    {
        public string Group { get; set; }

        public string Name { get; set; }

        public decimal Value { get; set; }
    }
}
