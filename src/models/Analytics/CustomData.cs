namespace act.web.api.models.Analytics
{
    /// <summary>One value of a field and the figure for it (a count, or an aggregate when Value is null).</summary>
    public class CustomData
    {
        public string Field { get; set; }

        public object Value { get; set; }

        public decimal Result { get; set; }
    }
}
