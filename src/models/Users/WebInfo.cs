using System.Collections.Generic;
using Act.Framework.MutableEntities;
using Newtonsoft.Json;

namespace act.web.api.models.Users
{
    /// <summary>
    /// A named group of links kept for a record type: its id (the name in base64), its name and its links.
    /// </summary>
    public class WebInfo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public List<HyperLinks> HyperLinks { get; set; } = new List<HyperLinks>();

        [JsonIgnore]
        public MutableEntityURLGroup MutableEntityURLGroup { get; set; }
    }
}
