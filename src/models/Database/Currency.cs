/*
 * Holds a currency's code and the symbols, separators and decimal digits used to write its
 * amounts, as plain settable values.
 */
namespace act.web.api.models.Database
{
    /// <summary>A currency and how its amounts are written.</summary>
    public class Currency
    {
        public string Code { get; set; }

        /// <summary>
        /// Digits after DecimalSeparator; with 2 and '.', 1234.5 is written 1234.50.
        /// </summary>
        public int DecimalDigits { get; set; }

        public string Country { get; set; }

        public string DecimalSeparator { get; set; }

        public string Description { get; set; }

        public string DisplayText { get; set; }

        public string GroupSeparator { get; set; }

        public string NegativeSign { get; set; }

        public string PercentSymbol { get; set; }

        public string Symbol { get; set; }
    }
}
