using Act.Framework.CustomEntities;
using Act.SDK.Mapping;

namespace act.web.api.Models
{
    /// <summary>
    /// This little class is to allow the json serializer to serialize the key of a property, and value of a custom entity field descriptor
    /// </summary>
    public class ActCustomPropertyDescriptor
    {
        /// <summary>
        /// Property stays null here, so consumers must handle a descriptor that only has a name.
        /// </summary>
        public ActCustomPropertyDescriptor(string propertyName)
        {
            Name = propertyName;
        }

        /// <summary>
        /// Pairs the property key with its custom entity field descriptor for JSON output.
        /// </summary>
        public ActCustomPropertyDescriptor(string propertyName, CustomEntityFieldDescriptor property)
        {
            Name = propertyName;
            Property = property;
        }

        public string Name { get; set; }
        public CustomEntityFieldDescriptor Property { get; set; }

    }
    
    /// <summary>
    /// This little class is to allow the json serializer to serialize the key of a property, and value of a custom field info
    /// </summary>
    public class ActPropertyDescriptor
    {
        /// <summary>
        /// Property stays null here; only the name is serialized with field details absent.
        /// </summary>
        public ActPropertyDescriptor(string propertyName)
        {
            Name = propertyName;
        }

        public ActPropertyDescriptor(string propertyName, ICustomFieldInfo property)
        {
            Name = propertyName;
            Property = property;
        }

        public string Name { get; set; }
        public ICustomFieldInfo Property { get; set; }

    }
}
