// Small working replacement of the engine SDK's mapper: copies model properties to and from records, by FieldMap column, by name or through CustomFields; the engine's system columns are only read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Act.Framework.Database;
using Act.Framework.MutableEntities;
using Act.SDK.Mapping.Converters;

namespace Act.SDK.Mapping.Converters
{
    public enum DetailFormats
    {
        Default = 0, None, Short, Basic, Summary, Detail, Full, All, ReadOnly
    }
}

namespace Act.SDK.Mapping
{
    public class Mapper : IFieldSource
    {
        public Mapper(MapHint hint, List<ICustomFieldInfo> customFields, List<string> schemaDescriptors, double frameworkVersion)
        {
            TypeMappedTo = hint?.ModelType;
            CustomFields = customFields ?? new List<ICustomFieldInfo>();
        }

        /// <summary>The model type this map serves.</summary>
        public Type TypeMappedTo { get; }

        public List<ICustomFieldInfo> CustomFields { get; }

        public ICustomFieldInfo Get(string name)
        {
            var property = TypeMappedTo?.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            var column = property?.GetCustomAttribute<FieldMap>()?.Column;
            if (column != null)
                return Field(column);
            return CustomFields.FirstOrDefault(f => Matches(f, name));
        }

        /// <summary>A field of a nested model (an address of a contact, say): prefix of the parent property, column of the nested one.</summary>
        public ICustomFieldInfo Get(PropertyInfo parent, string name)
        {
            var prefix = parent?.GetCustomAttribute<FieldMap>()?.Column;
            var property = parent?.PropertyType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            var column = property?.GetCustomAttribute<FieldMap>()?.Column;
            return prefix == null || column == null ? null : Field(prefix + column);
        }

        static bool Matches(ICustomFieldInfo f, string name)
            => string.Equals(f.UniqueName, name, StringComparison.OrdinalIgnoreCase)
               || string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)
               || string.Equals(f.Name?.Replace(" ", ""), name.Replace(" ", ""), StringComparison.OrdinalIgnoreCase);

        ICustomFieldInfo Field(string column)
            => CustomFields.FirstOrDefault(f => string.Equals(f.UniqueName, column, StringComparison.OrdinalIgnoreCase))
               ?? new CustomFieldInfo(new DBFieldDescriptor(null, column, column, FieldDataType.String));

        public TModel MapFromEntity<TModel, TWrap, TEntity>(TWrap source, TModel model = default(TModel), DetailFormats format = default(DetailFormats)) where TWrap : BaseFrameworkMutableEntity<TEntity>
        {
            model = MapFromWithoutCustomFields<TModel, TWrap, TEntity>(source, model, format);
            var row = source == null ? null : (source.Entity as MutableEntity)?.Row;
            var custom = model == null ? null : typeof(TModel).GetProperty("CustomFields");
            if (row != null && custom != null)
            {
                var values = custom.GetValue(model) as IDictionary<string, object> ?? (IDictionary<string, object>)Activator.CreateInstance(custom.PropertyType.IsInterface ? typeof(Dictionary<string, object>) : custom.PropertyType);
                foreach (var field in CustomFields.Where(f => f.IsCustom))
                    values[field.UniqueName] = row[field.UniqueName];
                custom.SetValue(model, values);
            }
            return model;
        }

        public TModel MapFromWithoutCustomFields<TModel, TWrap, TEntity>(TWrap source, TModel model = default(TModel), DetailFormats format = default(DetailFormats)) where TWrap : BaseFrameworkMutableEntity<TEntity>
        {
            if (source == null || source.Entity == null)
                return model;
            object target = model == null ? Activator.CreateInstance<TModel>() : (object)model;
            CopyFrom(source.Entity, target, "");
            ResetChanges(target);
            return (TModel)target;
        }

        /// <summary>As the three-type form, with the wrapper's entity type read from the argument.</summary>
        public TModel MapFromWithoutCustomFields<TModel, TEntity>(BaseFrameworkMutableEntity<TEntity> source, TModel model = default(TModel), DetailFormats format = default(DetailFormats))
            => MapFromWithoutCustomFields<TModel, BaseFrameworkMutableEntity<TEntity>, TEntity>(source, model, format);

        public void MapToEntity<TModel, TWrap, TEntity>(TModel model, TWrap target, bool partial = false, string[] excluded = null, DetailFormats format = default(DetailFormats)) where TWrap : BaseFrameworkMutableEntity<TEntity>
        {
            MapToWithoutCustomFields<TModel, TWrap, TEntity>(model, target, partial, excluded, format);
            var entity = target.Entity as MutableEntity;
            var custom = typeof(TModel).GetProperty("CustomFields")?.GetValue(model) as IDictionary<string, object>;
            if (entity == null || custom == null || (partial && !Changed(model, "CustomFields")))
                return;
            foreach (var value in custom)
            {
                var field = CustomFields.FirstOrDefault(f => f.IsCustom && Matches(f, value.Key));
                if (field != null)
                    entity[field.UniqueName] = value.Value;
            }
        }

        public void MapToWithoutCustomFields<TModel, TWrap, TEntity>(TModel model, TWrap target, bool partial = false, string[] excluded = null, DetailFormats format = default(DetailFormats)) where TWrap : BaseFrameworkMutableEntity<TEntity>
        {
            if (model == null || target == null || target.Entity == null)
                return;
            foreach (var property in typeof(TModel).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                if ((partial && !Changed(model, property.Name)) || (excluded != null && excluded.Contains(property.Name)))
                    continue;
                CopyTo(property, property.GetValue(model), target.Entity, "");
            }
        }

        /// <summary>The same, with the entity type taken from the wrapper.</summary>
        public void MapToEntity<TModel, TEntity>(TModel model, BaseFrameworkMutableEntity<TEntity> target, bool partial = false, string[] excluded = null, DetailFormats format = default(DetailFormats))
            => MapToEntity<TModel, BaseFrameworkMutableEntity<TEntity>, TEntity>(model, target, partial, excluded, format);

        /// <summary>The same, with the entity type taken from the wrapper.</summary>
        public void MapToWithoutCustomFields<TModel, TEntity>(TModel model, BaseFrameworkMutableEntity<TEntity> target, bool partial = false, string[] excluded = null, DetailFormats format = default(DetailFormats))
            => MapToWithoutCustomFields<TModel, BaseFrameworkMutableEntity<TEntity>, TEntity>(model, target, partial, excluded, format);

        /// <summary>The same, for callers that name the flag isPartial.</summary>
        public void MapToWithoutCustomFields<TModel, TWrap, TEntity>(TModel model, TWrap target, bool isPartial) where TWrap : BaseFrameworkMutableEntity<TEntity>
            => MapToWithoutCustomFields<TModel, TWrap, TEntity>(model, target, isPartial, null, default(DetailFormats));

        static bool Changed(object model, string name)
            => (model.GetType().GetProperty("ChangedProperties")?.GetValue(model) as IEnumerable<string>)?.Contains(name) ?? true;

        static void ResetChanges(object model)
            => (model.GetType().GetProperty("ChangedProperties")?.GetValue(model) as ICollection<string>)?.Clear();

        /// <summary>Fills the model's properties from the entity: mapped fields from its record, the rest by name.</summary>
        static void CopyFrom(object entity, object model, string prefix)
        {
            var row = (entity as MutableEntity)?.Row;
            foreach (var property in model.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                var column = property.GetCustomAttribute<FieldMap>()?.Column;
                if (column != null && row != null)
                {
                    if (IsNested(property.PropertyType))
                    {
                        var nested = Activator.CreateInstance(property.PropertyType);
                        CopyFrom(entity, nested, prefix + column);
                        ResetChanges(nested);
                        property.SetValue(model, nested);
                    }
                    else
                        Set(property, model, row[prefix + column]);
                    continue;
                }
                if (prefix.Length > 0)
                    continue;
                var source = entity.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (source != null && source.CanRead && source.GetIndexParameters().Length == 0)
                {
                    var value = source.GetValue(entity);
                    // An engine object under a nested model's name fills that model by name.
                    if (value != null && IsNested(property.PropertyType) && !property.PropertyType.IsInstanceOfType(value) && property.PropertyType.GetConstructor(Type.EmptyTypes) != null)
                    {
                        var nested = Activator.CreateInstance(property.PropertyType);
                        CopyFrom(value, nested, "");
                        ResetChanges(nested);
                        property.SetValue(model, nested);
                    }
                    else
                        Set(property, model, value);
                }
            }
        }

        /// <summary>The engine's system columns: it writes them itself (the created and edited dates, the record manager's name), so a model never does.</summary>
        static readonly string[] systemColumns = { "CREATEDATE", "EDITDATE", "RECORDMANAGER" };

        static void CopyTo(PropertyInfo property, object value, object entity, string prefix)
        {
            var column = property.GetCustomAttribute<FieldMap>()?.Column;
            var mutable = entity as MutableEntity;
            if (column != null && mutable != null)
            {
                if (IsNested(property.PropertyType))
                {
                    if (value != null)
                        foreach (var inner in property.PropertyType.GetProperties().Where(p => p.GetIndexParameters().Length == 0 && Changed(value, p.Name)))
                            CopyTo(inner, inner.GetValue(value), entity, prefix + column);
                }
                else if (!systemColumns.Contains(prefix + column, StringComparer.OrdinalIgnoreCase))
                    mutable[prefix + column] = value;
                return;
            }
            if (prefix.Length > 0)
                return;
            var target = entity.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // A nested model (a stage, say) has no plain conversion to the engine's object of that
            // name, whether it is set or null: the service links such objects itself.
            if (target != null && target.CanWrite && target.GetSetMethod() != null && !(IsNested(property.PropertyType) && !target.PropertyType.IsAssignableFrom(property.PropertyType)))
            {
                var converted = Convert(value, target.PropertyType, out var ok);
                if (ok) target.SetValue(entity, converted);
            }
        }

        static bool IsNested(Type type) => type.IsClass && type != typeof(string) && !typeof(IEnumerable).IsAssignableFrom(type);

        static void Set(PropertyInfo property, object model, object value)
        {
            var converted = Convert(value, property.PropertyType, out var ok);
            if (ok) property.SetValue(model, converted);
        }

        /// <summary>Converts between the engine's and the model's types where a plain conversion exists.</summary>
        internal static object Convert(object value, Type type, out bool ok)
        {
            ok = true;
            if (value == null || value is DBNull)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value))
                return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (target.IsEnum)
                    return value is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, value);
                if (target == typeof(string))
                    return value.ToString();
                if (target == typeof(Guid))
                    return Guid.Parse(value.ToString());
                if (value is IConvertible)
                    return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
                // A list or array converts item by item (engine days to model days, say).
                var element = target.IsArray ? target.GetElementType()
                    : target.IsGenericType && target.GetGenericTypeDefinition() == typeof(List<>) ? target.GetGenericArguments()[0] : null;
                if (element != null && value is IEnumerable items)
                {
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                    foreach (var item in items)
                    {
                        var converted = Convert(item, element, out var itemOk);
                        if (!itemOk)
                        {
                            ok = false;
                            return null;
                        }
                        list.Add(converted);
                    }
                    if (!target.IsArray)
                        return list;
                    var array = Array.CreateInstance(element, list.Count);
                    list.CopyTo(array, 0);
                    return array;
                }
            }
            catch (Exception)
            {
            }
            ok = false;
            return null;
        }
    }
}
