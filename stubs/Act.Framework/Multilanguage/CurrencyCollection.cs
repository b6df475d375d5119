// Stand-in for the CRM engine's list of currencies: one per country that the system's cultures know, sorted by display text.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Act.Framework.Multilanguage
{
    public partial class CurrencyCollection
    {
        public CurrencyCollection()
        {
            Currencies = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(Currency.FromCulture)
                .Where(c => c != null && !string.IsNullOrEmpty(c.Code))
                .GroupBy(c => c.DisplayText)
                .Select(g => g.First())
                .OrderBy(c => c.DisplayText)
                .ToList();
        }

        public IList<Currency> Currencies { get; }
    }
}
