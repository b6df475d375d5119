// Stand-in for the CRM engine's field groups: a named group of fields that is added and removed as one.
using System.Collections.Generic;

namespace Act.Framework.Database
{
    public abstract partial class FieldTemplate
    {
        protected FieldTemplate(string name, RecordType recordType)
        {
            Name = name;
            RecordType = recordType;
        }

        public string Name { get; }

        public RecordType RecordType { get; }

        internal abstract string Kind { get; }

        /// <summary>The group's fields: column suffix, display suffix and type.</summary>
        internal abstract IEnumerable<(string Column, string Display, FieldDataType Type)> Parts { get; }
    }
}
