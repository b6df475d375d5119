/*
 * Builds, per record type, a map from each mapped column to the camel-cased property path that
 * carries it, by reflecting over every type in this assembly whose MapHint names that record type.
 * GetProperties caches each map under a case-insensitive name, so the reflection runs once per
 * name and later callers share the same read-only dictionary.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Act.SDK.Mapping;

namespace act.web.api.models.MetaData
{
    /// <summary>
    /// The model property names of a record type's fields: each field's column (the alias the
    /// schema gives it) to the camel-cased name of the model property that carries its FieldMap.
    /// A nested model's fields go by "parent/child", e.g. "businessAddress/city".
    /// </summary>
    public static class ModelInfo
    {
        /// <summary>
        /// GetOrAdd may run Build more than once when threads race on one name, but only one result
        /// is kept.
        /// </summary>
        static readonly ConcurrentDictionary<string, IReadOnlyDictionary<string, string>> properties =
            new ConcurrentDictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <param name="recordType">A record type name such as "Contact"; "product_service" stands for Product.</param>
        public static IReadOnlyDictionary<string, string> GetProperties(string recordType)
        {
            var name = string.Equals(recordType, "product_service", StringComparison.OrdinalIgnoreCase) ? "Product" : recordType ?? string.Empty;
            return properties.GetOrAdd(name, Build);
        }

        static IReadOnlyDictionary<string, string> Build(string recordType)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var type in ModelTypes().Where(t => string.Equals(t.GetCustomAttribute<MapHint>(false)?.RecordType.ToString(), recordType, StringComparison.OrdinalIgnoreCase)))
            {
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    var column = property.GetCustomAttribute<FieldMap>()?.Column;
                    if (column == null)
                        continue;
                    var nested = property.PropertyType;
                    // Only a class-typed property such as Address is expanded, and only one level
                    // deep; strings and collections map as a single column.
                    if (nested.IsClass && nested != typeof(string) && !typeof(IEnumerable).IsAssignableFrom(nested))
                    {
                        foreach (var inner in nested.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                        {
                            var innerColumn = inner.GetCustomAttribute<FieldMap>()?.Column;
                            // The key joins prefix and inner column: BUSINESS_ with an inner CITY
                            // gives BUSINESS_CITY, valued businessAddress/city.
                            if (innerColumn != null && !result.ContainsKey(column + innerColumn))
                                result[column + innerColumn] = Camel(property.Name) + "/" + Camel(inner.Name);
                        }
                    }
                    else if (!result.ContainsKey(column))
                    {
                        // The first property found for a column wins; Contact and EmbeddedContact
                        // both map FULLNAME, and the key keeps whichever GetTypes listed first.
                        result[column] = Camel(property.Name);
                    }
                }
            }

            return result;
        }

        static IEnumerable<Type> ModelTypes()
        {
            try
            {
                return typeof(ModelInfo).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Keeps the types that did load when some fail, so one type that fails to load
                // does not empty every map.
                return e.Types.Where(t => t != null);
            }
        }

        /// <summary>
        /// Lowers only the first character: FullName gives fullName and ID gives iD.
        /// </summary>
        static string Camel(string name) => string.IsNullOrEmpty(name) ? name : char.ToLowerInvariant(name[0]) + name.Substring(1);
    }
}
