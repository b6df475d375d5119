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
        string name;
        string itemNumber;
        decimal? quantity;
        decimal? price;
        decimal? discount;
        decimal? discountPrice;
        decimal? total;
        decimal? cost;
        Dictionary<string, object> customFields;

        [JsonIgnore]
        public ICollection<string> ChangedProperties { get; } = new HashSet<string>();

        public Guid ID { get; set; }

        public Guid OpportunityID { get; set; }

        public Guid ProductID { get; set; }

        [FieldMap("NAME")]
        public string Name
        {
            get => name;
            set => Set(ref name, value, nameof(Name));
        }

        [FieldMap("ITEMNUMBER")]
        public string ItemNumber
        {
            get => itemNumber;
            set => Set(ref itemNumber, value, nameof(ItemNumber));
        }

        [FieldMap("QUANTITY")]
        public decimal? Quantity
        {
            get => quantity;
            set => Set(ref quantity, value, nameof(Quantity));
        }

        [FieldMap("PRICE")]
        public decimal? Price
        {
            get => price;
            set => Set(ref price, value, nameof(Price));
        }

        [FieldMap("DISCOUNT")]
        public decimal? Discount
        {
            get => discount;
            set => Set(ref discount, value, nameof(Discount));
        }

        [FieldMap("DISCOUNTPRICE")]
        public decimal? DiscountPrice
        {
            get => discountPrice;
            set => Set(ref discountPrice, value, nameof(DiscountPrice));
        }

        [FieldMap("TOTAL")]
        public decimal? Total
        {
            get => total;
            set => Set(ref total, value, nameof(Total));
        }

        [FieldMap("COST")]
        public decimal? Cost
        {
            get => cost;
            set => Set(ref cost, value, nameof(Cost));
        }

        public Dictionary<string, object> CustomFields
        {
            get => customFields;
            set => Set(ref customFields, value, nameof(CustomFields));
        }

        void Set<T>(ref T field, T value, string name)
        {
            field = value;
            ChangedProperties.Add(name);
        }
    }
}
