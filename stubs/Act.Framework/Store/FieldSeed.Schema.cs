// Stand-in for the CRM engine's field definitions: what the schema keeps of a field besides its column, name and type.
using System;
using System.Collections.Generic;
using Act.Framework.Database;

namespace Act.Framework.Store
{
    internal partial class FieldSeed
    {
        /// <summary>The field's id; given on first use when the seed has none.</summary>
        public Guid ID { get; set; }
        public bool IsPrimary { get; set; }
        public bool IsTracked { get; set; }
        public bool IsCalculated { get; set; }
        public string Formula { get; set; }
        public string FormulaDisplay { get; set; }
        /// <summary>A calculated field can be read but not written.</summary>
        public bool ReadOnly { get; set; }
        /// <summary>The phone or address group the field belongs to, by the group's name.</summary>
        public string Template { get; set; }
        public string TemplateKind { get; set; }
        public Dictionary<FieldProperty, object> Attributes { get; set; } = new Dictionary<FieldProperty, object>();
    }
}
