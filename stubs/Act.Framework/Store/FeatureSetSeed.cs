// Stand-in for the CRM engine's catalogue of feature groups, as seed.json lists them.
using System;

namespace Act.Framework.Store
{
    internal class FeatureSetSeed
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
    }
}
