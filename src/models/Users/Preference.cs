namespace act.web.api.models.Users
{
    /// <summary>A preference of the user or, when IsAdmin, of the whole database.</summary>
    public class Preference
    {
        /// <summary>The base64 form of the name (UTF-8).</summary>
        public string Id { get; set; }

        public string Name { get; set; }

        public object Value { get; set; }

        public bool IsAdmin { get; set; }
    }
}
