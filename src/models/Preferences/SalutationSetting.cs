namespace act.web.api.models.Preferences
{
    /// <summary>One salutation option, by its code (e.g. "USEFIRSTNAME").</summary>
    public class SalutationSetting
    {
        public string Code { get; set; }

        public bool Value { get; set; }
    }
}
