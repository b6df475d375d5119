/*
 * Holds one product line of an opportunity, with FieldMap tying its name, item number and money
 * fields to engine columns. Each of those setters, and CustomFields, adds its name to
 * ChangedProperties, a HashSet, so a member set twice appears once. An unchanged value assigned
 * again still counts. The three ids are untracked auto-properties.
 */
using System;
using System.Collections.Generic;
using Act.Framework;
using Act.SDK.Mapping;
using Newtonsoft.Json;

namespace act.web.api.models.Opportunities
{
    /// <summary>
    /// A product line of an opportunity, taken from the catalogue product ProductID (empty for
    /// none). ChangedProperties names each member the request set, so a partial update touches
    /// only those.
    /// </summary>
    [MapHint(null, RecordType.OpportunityProduct)]
    public class OpportunityProduct
    {
        /// <summary>
        /// Backing fields for the tracked members. The nullable decimals let a member be left
        /// unset, which differs from holding 0.
        /// </summary>
        string name;
        string itemNumber;
        decimal? quantity;
        decimal? price;
        decimal? discount;
        decimal? discountPrice;
        decimal? total;
        decimal? cost;
        Dictionary<string, object> customFields;

        /// <summary>
        /// Kept out of JSON and get-only, so only the setters fill it.
        /// </summary>
        [JsonIgnore]
        public ICollection<string> ChangedProperties { get; } = new HashSet<string>();

        /// <summary>
        /// ID, OpportunityID and ProductID never enter ChangedProperties, so setting them alone
        /// marks nothing as changed.
        /// </summary>
        public Guid ID { get; set; }

        public Guid OpportunityID { get; set; }

        public Guid ProductID { get; set; }

        [FieldMap("NAME")]
        public string Name
        {
            get => name;
            set { name = value; ChangedProperties.Add(nameof(Name)); }
        }

        [FieldMap("ITEMNUMBER")]
        public string ItemNumber
        {
            get => itemNumber;
            set { itemNumber = value; ChangedProperties.Add(nameof(ItemNumber)); }
        }

        [FieldMap("QUANTITY")]
        public decimal? Quantity
        {
            get => quantity;
            set { quantity = value; ChangedProperties.Add(nameof(Quantity)); }
        }

        [FieldMap("PRICE")]
        public decimal? Price
        {
            get => price;
            set { price = value; ChangedProperties.Add(nameof(Price)); }
        }

        [FieldMap("DISCOUNT")]
        public decimal? Discount
        {
            get => discount;
            set { discount = value; ChangedProperties.Add(nameof(Discount)); }
        }

        [FieldMap("DISCOUNTPRICE")]
        public decimal? DiscountPrice
        {
            get => discountPrice;
            set { discountPrice = value; ChangedProperties.Add(nameof(DiscountPrice)); }
        }

        [FieldMap("TOTAL")]
        public decimal? Total
        {
            get => total;
            set { total = value; ChangedProperties.Add(nameof(Total)); }
        }

        [FieldMap("COST")]
        public decimal? Cost
        {
            get => cost;
            set { cost = value; ChangedProperties.Add(nameof(Cost)); }
        }

        /// <summary>
        /// Only assigning a new dictionary is recorded. Editing entries of the current one through
        /// the getter is not.
        /// </summary>
        public Dictionary<string, object> CustomFields
        {
            get => customFields;
            set { customFields = value; ChangedProperties.Add(nameof(CustomFields)); }
        }
    }
}
