using System;
using Act.Framework.MutableEntities;

namespace act.web.api.models.Users
{
    /// <summary>
    /// A user or team that may see a record: its id, its kind and its name.
    /// </summary>
    public class Accessor
    {
        public Accessor()
        {
        }

        public Accessor(Guid id, AccessorType accessorType, string name)
        {
            Id = id;
            AccessorType = accessorType;
            Name = name;
        }

        public Guid Id { get; set; }

        public AccessorType AccessorType { get; set; }

        public string Name { get; set; }
    }
}
