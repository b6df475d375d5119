// Stand-in for the CRM engine's field descriptor as the schema designer sees it: a copy of the field's definition that Save writes back.
using System;
using System.Linq;
using Act.Framework.PickLists;

namespace Act.Framework.Database
{
    public partial class FieldDescriptor
    {
        /// <summary>A new user-defined field of a record type; its column is its name with every other character than letters and digits turned into an underscore.</summary>
        public FieldDescriptor(string name, RecordType recordType, FieldDataType type)
            : this(name, recordType, type, ColumnOf(name))
        {
        }

        internal FieldDescriptor(string name, RecordType recordType, FieldDataType type, string column)
            : base(null, column, name, type)
        {
            ID = Guid.NewGuid();
            RecordType = recordType;
            IsCustomField = true;
            FieldDescriptorCollection.RecordTypeNames.TryGetValue(recordType, out var entityName);
            EntityName = entityName;
            Alias = ColumnName;
            Attributes = new FieldAttributeCollection(null);
        }

        internal static string ColumnOf(string name)
            => new string((name ?? string.Empty).Trim().Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());

        public Guid ID { get; private set; }

        public Guid Id => ID;

        /// <summary>The field's display name.</summary>
        public new string Name
        {
            get => FieldDisplayName;
            set => FieldDisplayName = value;
        }

        /// <summary>The name the field's values go by outside the engine: its column.</summary>
        public string Alias { get; private set; }

        /// <summary>The record type the field belongs to, by name (e.g. "Contact").</summary>
        public string EntityName { get; private set; }

        public bool IsPrimary { get; set; }

        public bool IsTracked { get; set; }

        public bool IsCalculated { get; set; }

        /// <summary>A field of a phone or address group.</summary>
        public bool IsVirtual { get; internal set; }

        public string ColumnCalDefinition { get; set; }

        public string ColumnCalDisplay { get; set; }

        public FieldAttributeCollection Attributes { get; private set; }

        internal bool ReadOnly { get; private set; }

        internal string Template { get; set; }

        internal string TemplateKind { get; set; }

        /// <summary>The schema's column of the field.</summary>
        public MetaData.Column Column => MetaData.Column.Of(this);

        /// <summary>Fills the descriptor from the schema's definition of the field.</summary>
        internal void Load(string entityName, Store.FieldSeed seed)
        {
            if (seed.ID == Guid.Empty)
                seed.ID = Guid.NewGuid();
            ID = seed.ID;
            EntityName = entityName;
            Alias = ColumnName;
            IsPrimary = seed.IsPrimary;
            IsTracked = seed.IsTracked;
            IsCalculated = seed.IsCalculated;
            ColumnCalDefinition = seed.Formula;
            ColumnCalDisplay = seed.FormulaDisplay;
            ReadOnly = seed.ReadOnly;
            Template = seed.Template;
            TemplateKind = seed.TemplateKind;
            IsVirtual = seed.Template != null;
            Attributes = new FieldAttributeCollection(seed.Attributes);
        }

        /// <summary>Writes the descriptor's definition into the schema's.</summary>
        internal void WriteTo(Store.FieldSeed seed)
        {
            seed.ID = ID;
            seed.Name = FieldDisplayName;
            seed.Type = ACTFieldType.ToString();
            seed.AllowEmpty = AllowEmpty;
            seed.Custom = IsCustomField;
            seed.IsPrimary = IsPrimary;
            seed.IsTracked = IsTracked;
            seed.IsCalculated = IsCalculated;
            seed.Formula = ColumnCalDefinition;
            seed.FormulaDisplay = ColumnCalDisplay;
            seed.ReadOnly = ReadOnly;
            seed.Template = Template;
            seed.TemplateKind = TemplateKind;
            var pickList = Attributes[FieldProperty.PickList] as PickListAttribute;
            if (pickList != null && pickList.PickListID == Guid.Empty)
                Attributes.Values.Remove(FieldProperty.PickList);
            seed.PickList = pickList == null ? seed.PickList : pickList.PickListID == Guid.Empty ? null : pickList.Name;
            seed.Attributes = new System.Collections.Generic.Dictionary<FieldProperty, object>(Attributes.Values);
        }

        /// <summary>Only Read makes the field read-only; any other level leaves it writable.</summary>
        public void SetValidAccessLevels(MetaData.Column.ValidAccessType access)
        {
            ReadOnly = access == MetaData.Column.ValidAccessType.Read;
        }

        public void SetFieldType(FieldDataType type)
        {
            ACTFieldType = type;
        }

        /// <summary>Text lists bind to text fields, number lists to number fields.</summary>
        public bool CanBindTo(PickListType type)
        {
            switch (ACTFieldType)
            {
                case FieldDataType.String:
                case FieldDataType.Memo:
                    return type == PickListType.String;
                case FieldDataType.Int:
                case FieldDataType.Decimal:
                case FieldDataType.Money:
                    return type == PickListType.Number;
                default:
                    return false;
            }
        }
    }
}
