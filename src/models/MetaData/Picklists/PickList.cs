using System;
using System.Collections.Generic;
using Act.Framework.PickLists;
using Act.SDK.Mapping;

namespace act.web.api.models.MetaData.Picklists
{
    /// <summary>A drop-down list with the fields of a record type that are bound to it.</summary>
    [MapHint]
    public class PickList
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public PickListType Type { get; set; }

        public string RecordType { get; set; }

        public List<ColumnBindings> Fields { get; set; } = new List<ColumnBindings>();
    }
}
