using System;

namespace act.web.api.models.Users
{
    /// <summary>The group a permission belongs to.</summary>
    public class FeatureSet
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Alias { get; set; }

        public string Description { get; set; }
    }
}
