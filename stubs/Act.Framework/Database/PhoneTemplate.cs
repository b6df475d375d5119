// Stand-in for the CRM engine's phone group: a number, its extension and the number as shown.
using System.Collections.Generic;

namespace Act.Framework.Database
{
    public partial class PhoneTemplate : FieldTemplate
    {
        public PhoneTemplate(string name, RecordType recordType) : base(name, recordType) { }

        internal override string Kind => "Phone";

        internal override IEnumerable<(string Column, string Display, FieldDataType Type)> Parts => new[]
        {
            ("number", "Phone", FieldDataType.PhoneNumber), ("suffix", "Extension", FieldDataType.String), ("numberdisplay", "Display", FieldDataType.String)
        };
    }
}
