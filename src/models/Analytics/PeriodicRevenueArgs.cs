using System;

namespace act.web.api.models.Analytics
{
    /// <summary>
    /// The periods of a revenue query: Interval ("Month", "Quarter" or "Year") from Start to End,
    /// quarters and years beginning at the fiscal year's first month (FiscalYearStart, 1 to 12).
    /// </summary>
    public class PeriodicRevenueArgs
    {
        public string Interval { get; set; }

        public DateTime Start { get; set; }

        public DateTime End { get; set; }

        public int FiscalYearStart { get; set; } = 1;
    }
}
