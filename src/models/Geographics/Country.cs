using System;
using Act.SDK.Mapping;

namespace act.web.api.models.Geographics
{
    /// <summary>
    /// A country that phone numbers are shown for, with its dialling code.
    /// </summary>
    [MapHint]
    public class Country
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        public int CountryCode { get; set; }
    }
}
