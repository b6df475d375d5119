namespace act.web.api.models.Utilities
{
    /// <summary>The names of a culture and its date and time patterns.</summary>
    public class Culture
    {
        public string DisplayName { get; set; }

        public string Name { get; set; }

        public string NativeName { get; set; }

        public string TwoLetterISOLanguageName { get; set; }

        public string ThreeLetterISOLanguageName { get; set; }

        public DateFormat DateTimeFormat { get; set; }
    }
}
