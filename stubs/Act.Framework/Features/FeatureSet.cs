// Stand-in for the CRM engine's feature group: its id, names and description.
using System;

namespace Act.Framework.Features
{
    public partial class FeatureSet
    {
        internal FeatureSet(Guid id, string staticName, string displayName, string description)
        {
            ID = id;
            StaticName = staticName;
            DisplayName = displayName;
            Description = description;
        }

        public Guid ID { get; }

        public string StaticName { get; }

        public string DisplayName { get; }

        public string Description { get; }
    }
}
