/*
 * Carries a contact between the API's JSON and the stored record, with each FieldMap naming the
 * column behind a property. Each tracked setter adds its own property name to ChangedProperties,
 * so after Json.NET fills an instance the set names the members the request body carried, even
 * those sent as null. Created and Edited are plain properties that are never tracked. ID,
 * CompanyID and the country code and mask properties carry no FieldMap, so column mapping skips
 * them.
 */
using System;
using System.Collections.Generic;
using Act.Framework;
using Act.SDK.Mapping;
using Newtonsoft.Json;

namespace act.web.api.models.Contacts
{
    /// <summary>
    /// A contact: its name and its parts, its company, its e-mail, business address and phones,
    /// and its user-defined fields. The setters record the names of the properties set, so a
    /// PATCH writes only those.
    /// </summary>
    [MapHint("Contacts", RecordType.Contact)]
    public class Contact
    {
        Guid id;
        string fullName, namePrefix, firstName, middleName, lastName, nameSuffix, company, emailAddress, recordManager;
        Guid? companyId;
        Address businessAddress;
        string businessPhone, businessMaskFormat, mobilePhone, mobileMaskFormat;
        int? businessCountryCode, mobileCountryCode;
        /// <summary>
        /// The initializer writes the field, not the property, so a new instance starts with
        /// ChangedProperties empty and CustomFields an empty dictionary rather than null.
        /// </summary>
        Dictionary<string, object> customFields = new Dictionary<string, object>();

        /// <summary>
        /// JsonIgnore keeps the set out of responses and out of what request bodies fill; a setter
        /// adds its name even when the value is unchanged or null, and names are never removed.
        /// </summary>
        [JsonIgnore]
        public HashSet<string> ChangedProperties { get; } = new HashSet<string>();

        public Guid ID { get => id; set { id = value; ChangedProperties.Add(nameof(ID)); } }

        [FieldMap("FULLNAME")]
        public string FullName { get => fullName; set { fullName = value; ChangedProperties.Add(nameof(FullName)); } }

        [FieldMap("NAMEPREFIX")]
        public string NamePrefix { get => namePrefix; set { namePrefix = value; ChangedProperties.Add(nameof(NamePrefix)); } }

        [FieldMap("FIRSTNAME")]
        public string FirstName { get => firstName; set { firstName = value; ChangedProperties.Add(nameof(FirstName)); } }

        [FieldMap("MIDDLENAME")]
        public string MiddleName { get => middleName; set { middleName = value; ChangedProperties.Add(nameof(MiddleName)); } }

        [FieldMap("LASTNAME")]
        public string LastName { get => lastName; set { lastName = value; ChangedProperties.Add(nameof(LastName)); } }

        [FieldMap("NAMESUFFIX")]
        public string NameSuffix { get => nameSuffix; set { nameSuffix = value; ChangedProperties.Add(nameof(NameSuffix)); } }

        /// <summary>Whether the request set a part of the name.</summary>
        [JsonIgnore]
        public bool IsSetNamePart => ChangedProperties.Overlaps(new[] { nameof(NamePrefix), nameof(FirstName), nameof(MiddleName), nameof(LastName), nameof(NameSuffix) });

        [FieldMap("COMPANYNAME")]
        public string Company { get => company; set { company = value; ChangedProperties.Add(nameof(Company)); } }

        /// <summary>The linked company; the service links it.</summary>
        public Guid? CompanyID { get => companyId; set { companyId = value; ChangedProperties.Add(nameof(CompanyID)); } }

        [FieldMap("EMAIL")]
        public string EmailAddress { get => emailAddress; set { emailAddress = value; ChangedProperties.Add(nameof(EmailAddress)); } }

        /// <summary>
        /// BUSINESS_ is a prefix, not a column: column mapping joins it with the FieldMap columns
        /// of the Address properties, so an inner column CITY would give BUSINESS_CITY.
        /// </summary>
        [FieldMap("BUSINESS_")]
        public Address BusinessAddress { get => businessAddress; set { businessAddress = value; ChangedProperties.Add(nameof(BusinessAddress)); } }

        [FieldMap("BUSINESS_PHONE")]
        public string BusinessPhone { get => businessPhone; set { businessPhone = value; ChangedProperties.Add(nameof(BusinessPhone)); } }

        public int? BusinessCountryCode { get => businessCountryCode; set { businessCountryCode = value; ChangedProperties.Add(nameof(BusinessCountryCode)); } }

        public string BusinessMaskFormat { get => businessMaskFormat; set { businessMaskFormat = value; ChangedProperties.Add(nameof(BusinessMaskFormat)); } }

        [FieldMap("MOBILE_PHONE")]
        public string MobilePhone { get => mobilePhone; set { mobilePhone = value; ChangedProperties.Add(nameof(MobilePhone)); } }

        public int? MobileCountryCode { get => mobileCountryCode; set { mobileCountryCode = value; ChangedProperties.Add(nameof(MobileCountryCode)); } }

        public string MobileMaskFormat { get => mobileMaskFormat; set { mobileMaskFormat = value; ChangedProperties.Add(nameof(MobileMaskFormat)); } }

        [FieldMap("RECORDMANAGER")]
        public string RecordManager { get => recordManager; set { recordManager = value; ChangedProperties.Add(nameof(RecordManager)); } }

        /// <summary>
        /// No backing field and no tracking, so setting Created or Edited never enters
        /// ChangedProperties and a change-driven write leaves them out.
        /// </summary>
        [FieldMap("CREATEDATE")]
        public DateTime? Created { get; set; }

        [FieldMap("EDITDATE")]
        public DateTime? Edited { get; set; }

        /// <summary>
        /// Replace makes Json.NET build a new dictionary and call the setter, which records
        /// CustomFields; if it reused the existing one it would add entries through the getter and
        /// the name would never be recorded.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public Dictionary<string, object> CustomFields { get => customFields; set { customFields = value; ChangedProperties.Add(nameof(CustomFields)); } }
    }
}
