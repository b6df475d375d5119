using System;
using System.Collections.Generic;
using Act.SDK.Mapping;
using Newtonsoft.Json;

namespace act.web.api.models.Opportunities
{
    /// <summary>
    /// The sales process of an opportunity. A filter on ID or Name tests the opportunity's process
    /// fields. ChangedProperties names each member the request set, so a partial update touches
    /// only those.
    /// </summary>
    [MapHint]
    public partial class Process
    {
        string name;
        string description;
        ProcessStatus status;

        [JsonIgnore]
        public ICollection<string> ChangedProperties { get; } = new HashSet<string>();

        public Guid ID { get; set; }

        public string Name
        {
            get => name;
            set { name = value; ChangedProperties.Add(nameof(Name)); }
        }

        public string Description
        {
            get => description;
            set { description = value; ChangedProperties.Add(nameof(Description)); }
        }

        public ProcessStatus Status
        {
            get => status;
            set { status = value; ChangedProperties.Add(nameof(Status)); }
        }

        public int StagesCount { get; set; }

        public List<Stage> Stages { get; set; } = new List<Stage>();
    }
}
