using System;
using System.Collections.Generic;
using Act.Framework;
using Act.SDK.Mapping;

namespace act.web.api.models.Companies
{
    /// <summary>
    /// A division of a company, with its own divisions nested under it.
    /// </summary>
    [MapHint("Companies", RecordType.Company)]
    public class SubCompany
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        public Guid RootParentID { get; set; }

        public Guid ParentID { get; set; }

        public bool HasDivisions { get; set; }

        public int HierarchyLevel { get; set; }

        public List<SubCompany> Divisions { get; set; }
    }
}
