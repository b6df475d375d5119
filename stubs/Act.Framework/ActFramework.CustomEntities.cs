// Stand-in for the CRM engine's session: its custom entities.
using Act.Framework.CustomEntities;

namespace Act.Framework
{
    public partial class ActFramework
    {
        CustomEntityCollection customEntities;

        public CustomEntityCollection CustomEntities => customEntities ?? (customEntities = new CustomEntityCollection(this));
    }
}
