using System;

namespace act.web.api.models.MetaData.Schema
{
    /// <summary>The drop-down list a new field binds to: by Id, or by Name when Id is null.</summary>
    public class NewPickListInfo
    {
        public Guid? Id { get; set; }

        public string Name { get; set; }

        public bool? IsLimitToList { get; set; }

        public bool? IsMultiSelect { get; set; }

        public bool? IsTypeAhead { get; set; }

        public bool? ShowDescription { get; set; }
    }
}
