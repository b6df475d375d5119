// Stand-in for the CRM engine's phone countries: a row of PHONE_COUNTRY (NAME, COUNTRYCODE).
using System;

namespace Act.Framework.Phones
{
    public partial class Country
    {
        internal Country(Store.Row row)
        {
            Row = row;
        }

        internal Store.Row Row { get; }

        public Guid ID => Row.ID;

        public string Name => (string)Row["NAME"];

        public int CountryCode => (int?)Row["COUNTRYCODE"] ?? 0;
    }
}
