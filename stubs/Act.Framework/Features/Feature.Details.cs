// Stand-in for the CRM engine's feature, continued: its names and its group, from the seed data's catalogue.
using System.Linq;

namespace Act.Framework.Features
{
    public partial class Feature
    {
        internal Store.SeedData Seed { get; set; }

        Store.FeatureSeed Entry => Seed?.Features.FirstOrDefault(f => f.ID == ID);

        public string FeatureName => Entry?.Name;

        public string FeatureDisplayName => Entry?.DisplayName;

        public FeatureSet FeatureSet
        {
            get
            {
                var set = Seed?.FeatureSets.FirstOrDefault(s => s.Name == Entry?.FeatureSet);
                return set == null ? null : new FeatureSet(set.ID, set.Name, set.DisplayName, set.Description);
            }
        }
    }
}
