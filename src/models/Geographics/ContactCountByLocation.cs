namespace act.web.api.models.Geographics
{
    /// <summary>
    /// The number of contacts whose business address is in a country, state and city.
    /// </summary>
    public class ContactCountByLocation
    {
        public string Country { get; set; }

        public string State { get; set; }

        public string City { get; set; }

        public int Count { get; set; }
    }
}
