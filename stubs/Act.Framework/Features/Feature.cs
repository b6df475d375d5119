// Stand-in for the CRM engine's feature (a permission a role holds): its id.
using System;

namespace Act.Framework.Features
{
    public partial class Feature
    {
        internal Feature(Guid id) { ID = id; }

        public Guid ID { get; }
    }
}
