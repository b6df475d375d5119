// Stand-in for the CRM engine's currency: its ISO code, the country that uses it, its names and how its amounts are written.
using System;
using System.Globalization;

namespace Act.Framework.Multilanguage
{
    public partial class Currency
    {
        internal Currency(RegionInfo region, CultureInfo culture)
        {
            Code = region.ISOCurrencySymbol;
            Country = region.EnglishName;
            Description = region.CurrencyEnglishName;
            DisplayText = string.Format("{0} - {1}", region.CurrencyEnglishName, region.EnglishName);
            Symbol = region.CurrencySymbol;
            FormatProvider = culture.NumberFormat;
        }

        public string Code { get; }

        public string Country { get; }

        public string Description { get; }

        public string DisplayText { get; }

        public string Symbol { get; }

        public IFormatProvider FormatProvider { get; }

        /// <summary>The currency of a culture, or null for a culture without a country.</summary>
        internal static Currency FromCulture(CultureInfo culture)
        {
            try
            {
                return culture.IsNeutralCulture || culture.LCID == CultureInfo.InvariantCulture.LCID ? null : new Currency(new RegionInfo(culture.Name), culture);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
