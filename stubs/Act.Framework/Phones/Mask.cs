// Stand-in for the CRM engine's phone masks: a PHONE_MASK row, '%' marking a digit of the number.
using System;

namespace Act.Framework.Phones
{
    public partial class Mask
    {
        readonly PhoneManager manager;

        internal Mask(PhoneManager manager, Store.Row row)
        {
            this.manager = manager;
            Row = row;
        }

        internal Store.Row Row { get; }

        public Guid ID => Row.ID;

        public string MaskText => (string)Row["MASKTEXT"];

        public bool Default => (bool?)Row["ISDEFAULT"] ?? false;

        public bool IsActive => (bool?)Row["ISACTIVE"] ?? false;

        public Country Country => manager.GetCountry((Guid?)Row["COUNTRYID"] ?? Guid.Empty);
    }
}
