namespace act.web.api.models.Preferences
{
    /// <summary>The colours of the calendar palette.</summary>
    public enum CalendarColors
    {
        Blue,
        Orange,
        Indigo,
        Purple,
        SkyBlue,
        Sunflower,
        Cherry,
        Jade,
        DodgerBlue,
        Iris
    }
}
