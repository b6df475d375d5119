// Stand-in for the CRM engine's phone fields: a phone number column of a record, and its value.
using Act.Framework.Database;
using Act.Framework.MutableEntities;

namespace Act.Framework.Phones
{
    public partial class PhoneNumberFieldDescriptor : MutableEntityFieldDescriptor
    {
        public PhoneNumberFieldDescriptor(string tableName, string columnName, string displayName, FieldDataType type)
            : base(tableName, columnName, displayName, type) { }
    }

    public partial class PhoneNumber
    {
    }
}
