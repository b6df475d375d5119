namespace act.web.api.models.Preferences
{
    /// <summary>A colour of the calendar palette in its usual notations.</summary>
    public class CalendarColorPalette
    {
        public CalendarColors Name { get; set; }

        public string Hex { get; set; }

        public string Rgb { get; set; }

        public string Cmyk { get; set; }

        public string Hsv { get; set; }

        public string Hsl { get; set; }
    }
}
