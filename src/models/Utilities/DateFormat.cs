/*
 * Holds six pattern strings of a culture's date and time formats as plain text;
 * Culture.DateTimeFormat carries one, and each pattern stays null until set.
 */
namespace act.web.api.models.Utilities
{
    /// <summary>The date and time patterns of a culture.</summary>
    public class DateFormat
    {
        public string FullDateTimePattern { get; set; }

        public string LongDatePattern { get; set; }

        public string LongTimePattern { get; set; }

        public string ShortDatePattern { get; set; }

        public string ShortTimePattern { get; set; }

        public string SortableDateTimePattern { get; set; }
    }
}
