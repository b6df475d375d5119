using Act.SDK.Mapping;

namespace act.web.api.models
{
    /// <summary>
    /// A postal address of a record. Each column is appended to the column prefix that the
    /// parent's address property maps to, as BUSINESS_ + CITY.
    /// </summary>
    public class Address
    {
        [FieldMap("ADDRESS1")]
        public string Line1 { get; set; }

        [FieldMap("ADDRESS2")]
        public string Line2 { get; set; }

        [FieldMap("ADDRESS3")]
        public string Line3 { get; set; }

        [FieldMap("CITY")]
        public string City { get; set; }

        [FieldMap("STATE")]
        public string State { get; set; }

        [FieldMap("POSTALCODE")]
        public string PostalCode { get; set; }

        [FieldMap("COUNTRY")]
        public string Country { get; set; }
    }
}
