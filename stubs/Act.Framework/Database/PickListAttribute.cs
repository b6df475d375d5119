// Stand-in for the CRM engine's binding of a field to a drop-down list, and how the field uses it.
using System;
using Act.Framework.PickLists;

namespace Act.Framework.Database
{
    public partial class PickListAttribute
    {
        /// <summary>No list: setting it removes a field's binding.</summary>
        public static readonly PickListAttribute None = new PickListAttribute(Guid.Empty, null, false, false, false, false);

        public PickListAttribute(PickList pickList, bool isLimitToList, bool isMultiSelect, bool isTypeAhead, bool showDescription)
            : this(pickList.ID, pickList.Name, isLimitToList, isMultiSelect, isTypeAhead, showDescription)
        {
        }

        internal PickListAttribute(Guid pickListId, string name, bool isLimitToList, bool isMultiSelect, bool isTypeAhead, bool showDescription)
        {
            PickListID = pickListId;
            Name = name;
            IsLimitToList = isLimitToList;
            IsMultiSelect = isMultiSelect;
            IsTypeAhead = isTypeAhead;
            ShowDescription = showDescription;
        }

        public Guid PickListID { get; }
        public string Name { get; }
        public bool IsLimitToList { get; }
        public bool IsMultiSelect { get; }
        public bool IsTypeAhead { get; }
        public bool ShowDescription { get; }
    }
}
