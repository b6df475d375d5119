// Small working replacement of the engine SDK's mapping library: finds the site's model types and maps their properties to entity fields and back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Act.Framework;
using Act.Framework.Database;
using Act.Framework.MutableEntities;

namespace Act.SDK.Mapping
{
    public enum AuthenticationMechanisms
    {
        BasicAuthentication,
        BearerToken
    }

    /// <summary>
    /// Marks a model type that needs a map, naming the ActFramework property of its records and
    /// their record type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MapHint : Attribute
    {
        public MapHint(string frameworkCollection = null, RecordType recordType = RecordType.None)
        {
            FrameworkCollection = frameworkCollection;
            RecordType = recordType;
        }

        public string FrameworkCollection { get; }

        public RecordType RecordType { get; }

        /// <summary>The model type that carries this hint.</summary>
        public Type ModelType { get; internal set; }

        public PropertyInfo FrameworkCollectionProperty => FrameworkCollection == null ? null : typeof(ActFramework).GetProperty(FrameworkCollection);
    }

    /// <summary>The entity field (column) a model property maps to; on a nested model, the column prefix.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class FieldMap : Attribute
    {
        public FieldMap(string column)
        {
            Column = column;
        }

        public string Column { get; }
    }

    public interface INeededMapProvider
    {
        ReadOnlyDictionary<Type, MapHint> Types { get; }
    }

    /// <summary>The model types of an assembly that carry a MapHint.</summary>
    public class NeededMapProvider : INeededMapProvider
    {
        public NeededMapProvider(Assembly assembly)
        {
            Types = new ReadOnlyDictionary<Type, MapHint>(assembly.GetTypes()
                .Select(t => new { Type = t, Hint = t.GetCustomAttribute<MapHint>(false) })
                .Where(t => t.Hint != null)
                .ToDictionary(t => t.Type, t => { t.Hint.ModelType = t.Type; return t.Hint; }));
        }

        public ReadOnlyDictionary<Type, MapHint> Types { get; }
    }

    public interface ICustomFieldInfo
    {
        string UniqueName { get; }
        string Name { get; }
        string DisplayName { get; }
        Type PropertyType { get; }
        PropertyDescriptor Descriptor { get; }
        bool IsCustom { get; }
    }

    public class CustomFieldInfo : ICustomFieldInfo
    {
        public CustomFieldInfo(PropertyDescriptor descriptor)
        {
            Descriptor = descriptor;
        }

        public virtual string UniqueName => (Descriptor as DBFieldDescriptor)?.ColumnName ?? Descriptor.Name;
        public virtual string Name => Descriptor.DisplayName;
        public virtual string DisplayName => Descriptor.DisplayName;
        public virtual Type PropertyType => Descriptor.PropertyType;
        public PropertyDescriptor Descriptor { get; }
        public bool AcceptsNull { get; set; }
        public bool IsCustom => (Descriptor as DBFieldDescriptor)?.IsCustomField ?? false;
    }

    public class ActSdkCustomFieldInfo : CustomFieldInfo
    {
        public ActSdkCustomFieldInfo(PropertyDescriptor descriptor, List<string> tableAliasNames, double frameworkVersion) : base(descriptor) { }
    }

    public class ActSDKHistoryFieldInfo : CustomFieldInfo
    {
        public ActSDKHistoryFieldInfo(PropertyDescriptor descriptor) : base(descriptor) { }
    }

    public class ActSDKNoteFieldInfo : CustomFieldInfo
    {
        public ActSDKNoteFieldInfo(PropertyDescriptor descriptor) : base(descriptor) { }
    }

    public class ActSDKProductFieldInfo : CustomFieldInfo
    {
        public ActSDKProductFieldInfo(PropertyDescriptor descriptor) : base(descriptor) { }
    }

    public interface IFieldSource
    {
        ICustomFieldInfo Get(string name);

        /// <summary>A field of a nested model, under the parent property's column prefix.</summary>
        ICustomFieldInfo Get(PropertyInfo parent, string name);
    }

    /// <summary>Wraps an engine object for the mapper; the base of every wrapper, so callers may name it for any of them.</summary>
    public class BaseFrameworkMutableEntity<T>
    {
        public BaseFrameworkMutableEntity(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }

    public class FrameworkEntity<T> : BaseFrameworkMutableEntity<T>
    {
        public FrameworkEntity(T entity) : base(entity) { }
    }

    public class FrameworkMutableEntity<T> : FrameworkEntity<T>
    {
        public FrameworkMutableEntity(T entity) : base(entity) { }
    }
}
