// Stand-in for the CRM engine's phone numbers: a number with its country code and mask; its field keeps the text in the column and the number beside it.
using Act.Framework.MutableEntities;

namespace Act.Framework.Phones
{
    public partial class PhoneNumber
    {
        public PhoneNumber(string number, string digits, Mask mask, int countryCode)
        {
            Number = number;
            Mask = mask;
            CountryCode = countryCode;
        }

        public string Number { get; }

        public Mask Mask { get; }

        public int CountryCode { get; }

        public override string ToString() => Number;
    }

    public partial class PhoneNumberFieldDescriptor
    {
        string NumberColumn => ColumnName + "#NUMBER";

        public override object GetValue(object component)
        {
            var row = (component as MutableEntity)?.Row;
            if (row == null)
                return null;
            var text = row[ColumnName] as string;
            var number = row[NumberColumn] as PhoneNumber;
            if (number != null && number.Number == text)
                return number;
            return string.IsNullOrEmpty(text) ? null : new PhoneNumber(text, null, null, 1);
        }

        public override void SetValue(object component, object value)
        {
            var row = ((MutableEntity)component).Row;
            var number = value as PhoneNumber;
            row[NumberColumn] = number;
            row[ColumnName] = number?.Number ?? value?.ToString();
        }
    }
}
