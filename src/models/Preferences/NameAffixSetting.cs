using System;
using System.Collections.Generic;

namespace act.web.api.models.Preferences
{
    /// <summary>A name-parser list (first names, last names or prefixes) and its values.</summary>
    public class NameAffixSetting
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public List<string> Items { get; set; }
    }
}
