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

        [JsonIgnore]
        public ICollection<string> ChangedProperties { get; } = new HashSet<string>();

        public Guid ID { get; set; }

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

        [FieldMap("PRICE")]
        public decimal Price
        {
            get => price;
            set => Set(ref price, value, nameof(Price));
        }

        [FieldMap("COST")]
        public decimal Cost
        {
            get => cost;
            set => Set(ref cost, value, nameof(Cost));
        }

        void Set<T>(ref T field, T value, string name)
        {
            field = value;
            ChangedProperties.Add(name);
        }
    }
}
