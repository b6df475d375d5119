using System;
using System.Collections.Generic;
using Act.SDK.Mapping;
using Newtonsoft.Json;

namespace act.web.api.models.Opportunities
{
    /// <summary>
    /// The stage of an opportunity. A filter on ID or Name tests the opportunity's stage fields.
    /// ChangedProperties names each member the request set, so a partial update touches only
    /// those.
    /// </summary>
    [MapHint]
    public partial class Stage
    {
        string name;
        int? number;
        string description;
        int? probability;

        [JsonIgnore]
        public ICollection<string> ChangedProperties { get; } = new HashSet<string>();

        public Guid ID { get; set; }

        public string Name
        {
            get => name;
            set { name = value; ChangedProperties.Add(nameof(Name)); }
        }

        /// <summary>The stage's place in its process, from 0.</summary>
        public int? Number
        {
            get => number;
            set { number = value; ChangedProperties.Add(nameof(Number)); }
        }

        public string Description
        {
            get => description;
            set { description = value; ChangedProperties.Add(nameof(Description)); }
        }

        public int? Probability
        {
            get => probability;
            set { probability = value; ChangedProperties.Add(nameof(Probability)); }
        }

        public Process Process { get; set; }
    }
}
