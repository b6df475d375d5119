// Stand-in for the CRM engine's phone manager: the contacts' phone fields, and the countries and masks numbers are shown with.
using System;
using System.Linq;
using Act.Framework.Contacts;

namespace Act.Framework.Phones
{
    public partial class PhoneManager
    {
        readonly ActFramework framework;

        internal PhoneManager(ActFramework framework)
        {
            this.framework = framework;
        }

        Store.Table Countries => framework.Store.Table("PHONE_COUNTRY");

        Store.Table Masks => framework.Store.Table("PHONE_MASK");

        /// <summary>The phone field of a contact by its name (its column); null when it is not a phone field.</summary>
        public PhoneNumberFieldDescriptor GetPhoneNumberFieldDescriptor(string name)
        {
            var field = framework.Contacts.GetMutableEntityFieldDescriptors().FirstOrDefault(f => f.ACTFieldType == Database.FieldDataType.PhoneNumber
                && (string.Equals(f.ColumnName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)));
            return field == null ? null : new PhoneNumberFieldDescriptor(field.TableName, field.ColumnName, field.DisplayName, field.ACTFieldType) { RecordType = field.RecordType };
        }

        internal Country GetCountry(Guid id)
        {
            lock (framework.Store.Sync)
            {
                var row = Countries.Get(id);
                return row == null ? null : new Country(row);
            }
        }

        public Country[] GetAllCountries()
        {
            lock (framework.Store.Sync)
                return Countries.Rows.Select(r => new Country(r)).ToArray();
        }

        /// <summary>The name of the (first) country with the code; null when none has it.</summary>
        public string GetCountryFromCountryCode(int countryCode)
            => GetAllCountries().FirstOrDefault(c => c.CountryCode == countryCode)?.Name;

        /// <summary>The country of the name, added when there is none.</summary>
        public Country AddCountry(string name)
        {
            lock (framework.Store.Sync)
            {
                var existing = GetAllCountries().FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
                if (existing != null)
                    return existing;
                var row = Countries.Insert(Guid.NewGuid());
                row["NAME"] = name;
                return new Country(row);
            }
        }

        /// <summary>The active masks (every mask with includeInactive).</summary>
        public Mask[] GetAllMasks(bool includeInactive)
        {
            lock (framework.Store.Sync)
                return Masks.Rows.Select(r => new Mask(this, r)).Where(m => includeInactive || m.IsActive).ToArray();
        }

        public Mask GetMaskByID(Guid id)
        {
            lock (framework.Store.Sync)
            {
                var row = Masks.Get(id);
                return row == null ? null : new Mask(this, row);
            }
        }

        /// <summary>A new active mask of the country; the country's first mask becomes its default.</summary>
        public Mask AddMask(string format, Country country, bool isDefault)
        {
            lock (framework.Store.Sync)
            {
                var first = !Masks.Rows.Any(r => (Guid?)r["COUNTRYID"] == country.ID);
                var row = Masks.Insert(Guid.NewGuid());
                row["MASKTEXT"] = format;
                row["COUNTRYID"] = country.ID;
                row["ISACTIVE"] = true;
                row["ISDEFAULT"] = false;
                var mask = new Mask(this, row);
                if (isDefault || first)
                    SetDefaultMask(mask);
                return mask;
            }
        }

        public void ActivateMask(Mask mask)
        {
            lock (framework.Store.Sync)
                mask.Row["ISACTIVE"] = true;
        }

        /// <summary>Deactivates a mask; a country's default mask stays active (false).</summary>
        public bool DeactivateMask(Mask mask)
        {
            lock (framework.Store.Sync)
            {
                if (mask == null || mask.Default)
                    return false;
                mask.Row["ISACTIVE"] = false;
                return true;
            }
        }

        /// <summary>Makes the mask its country's default (and active).</summary>
        public void SetDefaultMask(Mask mask)
        {
            lock (framework.Store.Sync)
            {
                var country = (Guid?)mask.Row["COUNTRYID"];
                foreach (var row in Masks.Rows.Where(r => (Guid?)r["COUNTRYID"] == country))
                    row["ISDEFAULT"] = false;
                mask.Row["ISDEFAULT"] = true;
                mask.Row["ISACTIVE"] = true;
            }
        }

        /// <summary>The default mask of the country (by name); null when it has none.</summary>
        public Mask GetDefaultMask(string country, bool activeOnly)
            => GetAllMasks(!activeOnly).FirstOrDefault(m => m.Default && string.Equals(m.Country?.Name, country, StringComparison.OrdinalIgnoreCase));

        /// <summary>The default mask for a contact's numbers: that of the contact's business country, else the first default mask.</summary>
        public Mask GetDefaultMask(Contact contact)
        {
            var country = contact?.Row["BUSINESS_COUNTRY"] as string;
            return (country == null ? null : GetDefaultMask(country, true)) ?? GetAllMasks(false).FirstOrDefault(m => m.Default);
        }
    }
}
