// Stand-in for the CRM engine's catalogue of features (permissions), as seed.json lists them.
using System;

namespace Act.Framework.Store
{
    internal class FeatureSeed
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string FeatureSet { get; set; }
    }
}
