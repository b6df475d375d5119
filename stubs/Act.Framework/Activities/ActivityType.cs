// Stand-in for the CRM engine's activity type: an ACTIVITYTYPE row (seeded or custom), changed on a copy until the activity manager saves it.
using System;
using System.Drawing;

namespace Act.Framework.Activities
{
    public partial class ActivityType
    {
        internal ActivityType(Store.Row row)
        {
            Row = row;
        }

        internal Store.Row Row { get; }

        public int ActivityTypeId => (int)Row["ACTIVITYTYPEID"];

        /// <summary>The type's number, under the name the API models read.</summary>
        public int Id => ActivityTypeId;

        /// <summary>The type's record id, under the names the API models read.</summary>
        public Guid ActivityTypeGuid => Row.ID;

        public Guid TaskTypeGuid => Row.ID;

        public string Name
        {
            get => (string)Row["NAME"];
            set => Row["NAME"] = value;
        }

        public string Description
        {
            get => (string)Row["DESCRIPTION"];
            set => Row["DESCRIPTION"] = value;
        }

        public bool IsActive => (bool?)Row["ISACTIVE"] ?? true;

        public bool IsCustom => (bool?)Row["ISCUSTOM"] ?? false;

        /// <summary>The pick list of the type's Regarding values; Guid.Empty when it has none.</summary>
        public Guid PickListId => (Guid?)Row["PICKLISTID"] ?? Guid.Empty;

        public override string ToString() => Name;
    }
}
