// Stand-in for the CRM engine's field schema: each record type's fields from the seed data, with descriptors that read and write values.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Act.Framework.MutableEntities;

namespace Act.Framework
{
    public enum RecordType
    {
        None = 0, Contact, Company, Group, Opportunity, History, Note, Activity, Product, OpportunityProduct,
        CustomContact, CustomCompany, CustomGroup, CustomOpportunity, CustomEntity, SecondaryContact, User
    }
}

namespace Act.Framework.Database
{
    public enum FieldDataType
    {
        String, Memo, Int, Decimal, Money, Bit, Date, DateTime, DateTimeOffset, DateTimeOffsetMDYTZ, Time, TimeStamp,
        Lookup, MemberCustomPicklistLookup, PhoneNumber, Url, Image, Picture, Twitter, Guid
    }

    /// <summary>Describes one column of a record type and reads or writes it on an entity.</summary>
    public partial class DBFieldDescriptor : PropertyDescriptor
    {
        public DBFieldDescriptor(string tableName, string columnName, string displayName, FieldDataType type)
            : base(columnName, new Attribute[0])
        {
            TableName = tableName;
            ColumnName = columnName;
            FieldDisplayName = displayName ?? columnName;
            ACTFieldType = type;
            AllowEmpty = true;
        }

        public string TableName { get; set; }
        public string ColumnName { get; }
        public string FieldDisplayName { get; set; }
        public override string DisplayName => FieldDisplayName;
        public FieldDataType ACTFieldType { get; set; }
        public bool AllowEmpty { get; set; }
        public bool IsCustomField { get; set; }
        public string PickListName { get; set; }
        public RecordType RecordType { get; set; }

        public override Type ComponentType => typeof(MutableEntity);
        public override bool IsReadOnly => false;

        public override Type PropertyType
        {
            get
            {
                switch (ACTFieldType)
                {
                    case FieldDataType.Int: return typeof(int?);
                    case FieldDataType.Decimal:
                    case FieldDataType.Money: return typeof(decimal?);
                    case FieldDataType.Bit: return typeof(bool?);
                    case FieldDataType.Date:
                    case FieldDataType.DateTime:
                    case FieldDataType.DateTimeOffset:
                    case FieldDataType.DateTimeOffsetMDYTZ:
                    case FieldDataType.Time:
                    case FieldDataType.TimeStamp: return typeof(DateTime?);
                    case FieldDataType.Guid: return typeof(Guid?);
                    case FieldDataType.Image:
                    case FieldDataType.Picture: return typeof(byte[]);
                    default: return typeof(string);
                }
            }
        }

        public override bool CanResetValue(object component) => true;
        public override void ResetValue(object component) => SetValue(component, null);
        public override bool ShouldSerializeValue(object component) => false;

        public override object GetValue(object component) => (component as MutableEntity)?.Row[ColumnName];

        public override void SetValue(object component, object value)
        {
            var entity = (MutableEntity)component;
            entity.Row[ColumnName] = Convert(value);
        }

        /// <summary>Brings a value to the column's type, as the database would store it.</summary>
        public object Convert(object value)
        {
            if (value == null || value is DBNull) return null;
            var target = Nullable.GetUnderlyingType(PropertyType) ?? PropertyType;
            if (target.IsInstanceOfType(value)) return value;
            if (target == typeof(string)) return value.ToString();
            if (target == typeof(Guid)) return Guid.Parse(value.ToString());
            if (value is string s && s.Length == 0) return null;
            return System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public partial class FieldDescriptor : DBFieldDescriptor
    {
        public FieldDescriptor(string tableName, string columnName, string displayName, FieldDataType type)
            : base(tableName, columnName, displayName, type) { }

        /// <summary>A field that the user defined, and so may remove.</summary>
        public bool IsRemovable => IsCustomField;
        public bool IsDefineField => IsCustomField;
    }

    /// <summary>The fields of each record type of the logged-on database.</summary>
    public partial class FieldDescriptorCollection
    {
        readonly ActFramework framework;

        internal FieldDescriptorCollection(ActFramework framework)
        {
            this.framework = framework;
        }

        internal static readonly Dictionary<RecordType, string> RecordTypeNames = new Dictionary<RecordType, string>
        {
            { RecordType.Contact, "Contact" }, { RecordType.Company, "Company" }, { RecordType.Group, "Group" },
            { RecordType.Opportunity, "Opportunity" }, { RecordType.History, "History" }, { RecordType.Note, "Note" },
            { RecordType.Activity, "Activity" }, { RecordType.Product, "Product" }, { RecordType.OpportunityProduct, "OpportunityProduct" },
            { RecordType.CustomContact, "Contact" }, { RecordType.CustomCompany, "Company" }, { RecordType.CustomGroup, "Group" },
            { RecordType.CustomOpportunity, "Opportunity" }, { RecordType.SecondaryContact, "Contact" }
        };

        public List<FieldDescriptor> GetFields(RecordType recordType)
        {
            var fields = GetFields<FieldDescriptor>(framework.Store, recordType);
            return (recordType >= RecordType.CustomContact && recordType <= RecordType.CustomOpportunity ? fields.Where(f => f.IsCustomField) : fields).ToList();
        }

        /// <summary>The descriptors of a record type, made as T from the seed's schema.</summary>
        internal static T[] GetFields<T>(Store.Database store, RecordType recordType) where T : FieldDescriptor
        {
            if (!RecordTypeNames.TryGetValue(recordType, out var name) || !store.Schema.TryGetValue(name, out var schema))
                return new T[0];
            return GetFields<T>(store, schema, recordType);
        }

        /// <summary>The descriptors of a record type's or a custom entity's schema, made as T.</summary>
        internal static T[] GetFields<T>(Store.Database store, Store.RecordTypeSeed schema, RecordType recordType) where T : FieldDescriptor
        {
            lock (store.Sync)
            {
                return schema.Fields.Select(f =>
                {
                    var d = (T)Activator.CreateInstance(typeof(T), schema.Table, f.Column, f.Name, (FieldDataType)Enum.Parse(typeof(FieldDataType), f.Type ?? "String", true));
                    d.AllowEmpty = f.AllowEmpty;
                    d.IsCustomField = f.Custom;
                    d.PickListName = f.PickList;
                    d.RecordType = recordType;
                    d.Load(schema.Name, f);
                    return d;
                }).ToArray();
            }
        }
    }
}
