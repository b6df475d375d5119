// Stand-in for the CRM engine's schema metadata as the schema designer reads it: a column's id, names, flags, attributes and list.
using System;
using System.Collections;
using System.Collections.Specialized;
using Act.Framework.Database;

namespace Act.Framework.MetaData
{
    public partial class Table
    {
        /// <summary>The table's columns by column name (case ignored), in the schema's order.</summary>
        public IDictionary ColumnByName { get; } = new OrderedDictionary(StringComparer.OrdinalIgnoreCase);
    }

    public partial class DataType
    {
        /// <summary>The name of the field's data type, e.g. "String" or "DateTime".</summary>
        public string ActDataType { get; internal set; }

        public bool IsNullable { get; internal set; }
    }

    public partial class Column
    {
        public enum ValidAccessType
        {
            Read,
            ReadWrite
        }

        public Guid Id { get; private set; }
        public string AliasName { get; private set; }
        public string DisplayName { get; private set; }
        public ushort Length { get; private set; }
        public int? Scale { get; private set; }
        public bool IsDefinedField { get; private set; }
        public bool IsDisplayed { get; private set; } = true;
        public bool IsProtected { get; private set; }
        public bool IsAllowBlank { get; private set; }
        public bool IsPrimary { get; private set; }
        public bool IsTracked { get; private set; }
        public string DefaultValue { get; private set; }
        public string FieldFormat { get; private set; }
        public string ChangeEvent { get; private set; }
        public string EnterEvent { get; private set; }
        public string LeaveEvent { get; private set; }

        public bool HasPickList => PickList != null && PickList.PicklistID != Guid.Empty;

        /// <summary>The column of a field, as its definition stands.</summary>
        internal static Column Of(FieldDescriptor field)
        {
            var domain = field.TemplateKind == "Address" ? DomainEnum.Address : DataType.DomainOf(field.ACTFieldType);
            var column = new Column(field.ColumnName, new DataType(domain) { ActDataType = field.ACTFieldType.ToString(), IsNullable = field.AllowEmpty })
            {
                ColumnType = TypeOf(field.ACTFieldType),
                Id = field.ID,
                AliasName = field.Alias,
                DisplayName = field.Name,
                Length = (ushort)((field.Attributes[FieldProperty.Length] as LengthAttribute)?.Length ?? 0),
                Scale = (field.Attributes[FieldProperty.DecimalPrecision] as DecimalPrecisionAttribute)?.Scale,
                IsDefinedField = field.IsCustomField,
                IsProtected = field.IsCalculated,
                IsAllowBlank = field.AllowEmpty,
                IsPrimary = field.IsPrimary,
                IsTracked = field.IsTracked,
                DefaultValue = field.Attributes[FieldProperty.DefaultValue]?.ToString(),
                FieldFormat = field.Attributes[FieldProperty.Mask]?.ToString(),
                ChangeEvent = field.Attributes[FieldProperty.ChangeAction]?.ToString(),
                EnterEvent = field.Attributes[FieldProperty.FocusAction]?.ToString(),
                LeaveEvent = field.Attributes[FieldProperty.LostFocusAction]?.ToString()
            };
            if (field.Attributes[FieldProperty.PickList] is PickListAttribute pickList && pickList.PickListID != Guid.Empty)
                column.PickList = new PickListInfo(pickList.PickListID)
                {
                    Name = pickList.Name,
                    IsLimitToList = pickList.IsLimitToList,
                    IsMultiSelect = pickList.IsMultiSelect,
                    IsTypeAhead = pickList.IsTypeAhead,
                    ShowDescription = pickList.ShowDescription
                };
            return column;
        }

        public partial class PickListInfo
        {
            /// <summary>The list's id, under the name the models read.</summary>
            public Guid ID => PicklistID;
            public string Name { get; internal set; }
            public bool IsLimitToList { get; internal set; }
            public bool IsMultiSelect { get; internal set; }
            public bool IsTypeAhead { get; internal set; }
            public bool ShowDescription { get; internal set; }
        }
    }
}
