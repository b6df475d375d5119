using System;

namespace act.web.api.Models
{
    public class DateRange
    {
        /// <summary>
        /// Lets serializers and model binding create an instance; both bounds then stay
        /// DateTime.MinValue.
        /// </summary>
        public DateRange() { }

        public DateRange(DateTime minimum, DateTime maximum) {
            Minimum = minimum;
            Maximum = maximum;
        }

        public DateTime Minimum { get; set; }
        public DateTime Maximum { get; set; }
    }
}
