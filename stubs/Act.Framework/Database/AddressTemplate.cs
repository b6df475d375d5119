// Stand-in for the CRM engine's address group: the lines, city, state, postal code and country of one address.
using System.Collections.Generic;

namespace Act.Framework.Database
{
    public partial class AddressTemplate : FieldTemplate
    {
        public AddressTemplate(string name, RecordType recordType) : base(name, recordType) { }

        internal override string Kind => "Address";

        internal override IEnumerable<(string Column, string Display, FieldDataType Type)> Parts => new[]
        {
            ("line1", "Address 1", FieldDataType.String), ("line2", "Address 2", FieldDataType.String), ("line3", "Address 3", FieldDataType.String),
            ("city", "City", FieldDataType.String), ("state", "State", FieldDataType.String), ("postalcode", "ZIP Code", FieldDataType.String),
            ("countryname", "Country", FieldDataType.String)
        };
    }
}
