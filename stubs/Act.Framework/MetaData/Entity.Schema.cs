// Stand-in for the CRM engine's schema metadata: the entities an entity belongs to.
using System.Linq;

namespace Act.Framework.MetaData
{
    public partial class Entity
    {
        /// <summary>The entities this one belongs to; null for a record type of its own.</summary>
        public Entity[] ParentEntities { get; internal set; }

        public bool IsParentEntity(Entity parent)
            => ParentEntities?.Any(p => p.Name == parent?.Name) ?? false;
    }
}
