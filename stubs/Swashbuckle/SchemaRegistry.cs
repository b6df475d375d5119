// Small replacement of Swashbuckle.Core 5, written for this project: turns CLR types into Swagger
// schemas, registering complex types once under "definitions" and referring to them by "$ref".
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using Newtonsoft.Json;

namespace Swashbuckle.Swagger
{
    public class SchemaRegistry
    {
        private readonly bool useFullTypeNames;
        private readonly bool enumsAsStrings;
        private readonly bool camelCaseEnums;

        /// <summary>
        /// This constructor takes only three flags, so no schema filters, model filters or custom
        /// type mappings ever run; Swashbuckle's SchemaRegistry is built from the JSON serializer
        /// settings together with such filters and mappings.
        /// </summary>
        internal SchemaRegistry(bool useFullTypeNames, bool enumsAsStrings, bool camelCaseEnums)
        {
            this.useFullTypeNames = useFullTypeNames;
            this.enumsAsStrings = enumsAsStrings;
            this.camelCaseEnums = camelCaseEnums;
        }

        /// <summary>The complex types registered so far, by schema id.</summary>
        public IDictionary<string, Schema> Definitions { get; } = new SortedDictionary<string, Schema>(StringComparer.Ordinal);

        /// <summary>
        /// The schema of <paramref name="type"/>: inline for primitives, enums, arrays and
        /// dictionaries, a reference into <see cref="Definitions"/> for other types. Null for
        /// types that say nothing about the body (void, action results, raw messages).
        /// </summary>
        public Schema GetOrRegister(Type type)
        {
            if (type == null || type == typeof(void) || typeof(IHttpActionResult).IsAssignableFrom(type) ||
                typeof(HttpResponseMessage).IsAssignableFrom(type) || typeof(HttpContent).IsAssignableFrom(type))
                return null;

            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type.IsEnum)
                return EnumSchema(type);

            var primitive = PrimitiveSchema(type);
            if (primitive != null)
                return primitive;

            var dictionaryValue = DictionaryValueType(type);
            if (dictionaryValue != null)
                return new Schema { type = "object", additionalProperties = GetOrRegister(dictionaryValue) ?? new Schema { type = "object" } };

            var element = ElementType(type);
            if (element != null)
                return new Schema { type = "array", items = GetOrRegister(element) ?? new Schema { type = "object" } };

            // Framework types (object, Type, JToken...) are described as free-form objects.
            var ns = type.Namespace ?? "";
            if (type == typeof(object) || ns == "System" || ns.StartsWith("System.") || ns.StartsWith("Microsoft.") || ns.StartsWith("Newtonsoft."))
                return new Schema { type = "object" };

            var id = SchemaId(type);
            // When a different type already holds this id, this stub quietly reuses the existing
            // definition, whereas Swashbuckle throws an InvalidOperationException for conflicting
            // schema ids and points to UseFullTypeNameInSchemaIds.
            if (!Definitions.ContainsKey(id))
            {
                var definition = new Schema { type = "object", properties = new SortedDictionary<string, Schema>(StringComparer.Ordinal) };
                Definitions[id] = definition; // registered before its properties, so cycles end here
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!property.CanRead || property.GetIndexParameters().Length > 0 || property.IsDefined(typeof(JsonIgnoreAttribute), true))
                        continue;
                    // Names come only from JsonProperty or the CLR property name, so a camel-case
                    // contract resolver on the JSON formatter has no effect here, unlike
                    // Swashbuckle, which takes property names from the serializer's contract
                    // resolver.
                    var name = property.GetCustomAttribute<JsonPropertyAttribute>(true)?.PropertyName ?? property.Name;
                    definition.properties[name] = GetOrRegister(property.PropertyType) ?? new Schema { type = "object" };
                }
            }
            return new Schema { @ref = "#/definitions/" + id };
        }

        internal static Type ElementType(Type type)
        {
            if (type == typeof(string))
                return null;
            if (type.IsArray)
                return type.GetElementType();
            var enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (enumerable != null)
                return enumerable.GetGenericArguments()[0];
            return typeof(IEnumerable).IsAssignableFrom(type) ? typeof(object) : null;
        }

        private static Type DictionaryValueType(Type type)
        {
            var dictionary = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>)
                ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            return dictionary?.GetGenericArguments()[1];
        }

        private static Schema PrimitiveSchema(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean: return new Schema { type = "boolean" };
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32: return new Schema { type = "integer", format = "int32" };
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64: return new Schema { type = "integer", format = "int64" };
                case TypeCode.Single: return new Schema { type = "number", format = "float" };
                case TypeCode.Double: return new Schema { type = "number", format = "double" };
                case TypeCode.Decimal: return new Schema { type = "number", format = "double" };
                case TypeCode.Char:
                case TypeCode.String: return new Schema { type = "string" };
                case TypeCode.DateTime: return new Schema { type = "string", format = "date-time" };
            }
            if (type == typeof(DateTimeOffset)) return new Schema { type = "string", format = "date-time" };
            if (type == typeof(Guid)) return new Schema { type = "string", format = "uuid" };
            if (type == typeof(TimeSpan)) return new Schema { type = "string" };
            if (type == typeof(Uri)) return new Schema { type = "string", format = "uri" };
            if (type == typeof(byte[])) return new Schema { type = "string", format = "byte" };
            if (typeof(Stream).IsAssignableFrom(type)) return new Schema { type = "file" };
            return null;
        }

        private Schema EnumSchema(Type type)
        {
            if (enumsAsStrings)
            {
                var names = Enum.GetNames(type).Select(n => (object)(camelCaseEnums ? char.ToLowerInvariant(n[0]) + n.Substring(1) : n));
                return new Schema { type = "string", @enum = names.ToList() };
            }
            var underlying = Enum.GetUnderlyingType(type);
            var schema = PrimitiveSchema(underlying);
            schema.@enum = Enum.GetValues(type).Cast<object>().Select(v => Convert.ChangeType(v, underlying)).Distinct().ToList();
            return schema;
        }

        private string SchemaId(Type type)
        {
            var name = type.Name;
            var tick = name.IndexOf('`');
            if (tick >= 0)
                name = name.Substring(0, tick);
            if (type.IsNested)
                name = SchemaId(type.DeclaringType) + "." + name;
            else if (useFullTypeNames && !string.IsNullOrEmpty(type.Namespace))
                name = type.Namespace + "." + name;
            if (type.IsGenericType)
                name += "[" + string.Join(",", type.GetGenericArguments().Select(SchemaId)) + "]";
            return name;
        }
    }
}
