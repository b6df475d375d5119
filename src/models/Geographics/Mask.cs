using System;
using Act.SDK.Mapping;

namespace act.web.api.models.Geographics
{
    /// <summary>
    /// A phone mask of a country ('%' marks a digit), and whether it is the country's default.
    /// </summary>
    [MapHint]
    public class Mask
    {
        public Guid ID { get; set; }

        public string MaskText { get; set; }

        public bool Default { get; set; }

        public Country Country { get; set; }
    }
}
