/*
 * Holds a catalogue product, with FieldMap tying each tracked property to an engine column. Each
 * setter except the one for ID adds its property name to ChangedProperties, a HashSet that starts
 * empty per instance. A member set twice appears once, and an unchanged value assigned again still
 * counts.
 */
using System;
using System.Collections.Generic;
using Act.Framework;
using Act.SDK.Mapping;
using Newtonsoft.Json;

namespace act.web.api.models.Products
{
    /// <summary>
    /// A product of the catalogue. ChangedProperties names each member the request set, so a
    /// partial update touches only those.
    /// </summary>
    [MapHint("Products", RecordType.Product)]
    public class Product
    {
        string name;
        string itemNumber;
        decimal price;
        decimal cost;

        /// <summary>
        /// Kept out of JSON and get-only, so only the setters add to it.
        /// </summary>
        [JsonIgnore]
        public ICollection<string> ChangedProperties { get; } = new HashSet<string>();

        public Guid ID { get; set; }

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

        /// <summary>
        /// Price and Cost are non-nullable, so they cannot hold null. An explicit 0 is still
        /// recorded as a change.
        /// </summary>
        [FieldMap("PRICE")]
        public decimal Price
        {
            get => price;
            set { price = value; ChangedProperties.Add(nameof(Price)); }
        }

        [FieldMap("COST")]
        public decimal Cost
        {
            get => cost;
            set { cost = value; ChangedProperties.Add(nameof(Cost)); }
        }
    }
}
