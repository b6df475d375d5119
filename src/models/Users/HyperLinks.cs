using Act.Framework.MutableEntities;
using Newtonsoft.Json;

namespace act.web.api.models.Users
{
    /// <summary>
    /// One link of a web info group: its id (the name in base64), its name and its address.
    /// </summary>
    public class HyperLinks
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Href { get; set; }

        [JsonIgnore]
        public MutableEntityURL MutableEntityURL { get; set; }
    }
}
